// Stand-in for the native module that CommInterop wraps (it ships as a native binary that
// can't be had). Compiled into CommInterop, it holds only the functions and native types that
// belvinor-CommInterop.cs calls. A CXString is a 4-byte handle into a table of unmanaged UTF-16
// strings, so the wrapper's fixed 32-bit offsets hold on a 64-bit runtime too. The discovery
// engine (DeviceDiscovery) and the HTTP client (XHttp) are plain stand-ins with no engine behind.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

/// <summary>The native device record: 84 bytes, laid out as PrintingDeviceClr reads it.</summary>
[StructLayout(LayoutKind.Sequential, Size = 84)]
public struct PrintingDevice
{
}

[StructLayout(LayoutKind.Sequential, Size = 104)]
internal struct DeviceDiscovery
{
}

[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct XHttp
{
}

internal static unsafe class NativeModule
{
    private const int StringFieldCount = 17;
    private static readonly object s_lock = new object();
    private static readonly Dictionary<int, IntPtr> s_strings = new Dictionary<int, IntPtr>();
    private static readonly IntPtr s_empty = Marshal.StringToHGlobalUni(string.Empty);
    private static int s_nextHandle;

    private static int Handle(CXString* s) => *(int*)s;

    /// <summary>Stores a copy of the text and writes its handle into the string; 0 stands for "".</summary>
    internal static void CXStringSet(CXString* s, string text)
    {
        CXStringDestroy(s);
        if (string.IsNullOrEmpty(text))
        {
            return;
        }
        lock (s_lock)
        {
            int handle = ++s_nextHandle;
            s_strings[handle] = Marshal.StringToHGlobalUni(text);
            *(int*)s = handle;
        }
    }

    public static char* CXStringPtr(CXString* s)
    {
        lock (s_lock)
        {
            return (char*)(s_strings.TryGetValue(Handle(s), out IntPtr p) ? p : s_empty);
        }
    }

    public static void CXStringAssign(CXString* target, CXString* source)
    {
        if (target != source)
        {
            CXStringSet(target, new string(CXStringPtr(source)));
        }
    }

    public static void CXStringDestroy(CXString* s)
    {
        lock (s_lock)
        {
            if (s_strings.TryGetValue(Handle(s), out IntPtr p))
            {
                Marshal.FreeHGlobal(p);
                s_strings.Remove(Handle(s));
            }
            *(int*)s = 0;
        }
    }

    public static void* OperatorNew(uint size)
    {
        return (void*)Marshal.AllocHGlobal((int)size);
    }

    public static void OperatorDelete(void* memory, uint size)
    {
        Marshal.FreeHGlobal((IntPtr)memory);
    }

    private static void Clear(void* memory, int size)
    {
        for (int i = 0; i < size; i++)
        {
            ((byte*)memory)[i] = 0;
        }
    }

    /// <summary>Every string empty, both flags false, discovery type and colour support 0.</summary>
    public static PrintingDevice* PrintingDeviceConstruct(PrintingDevice* device)
    {
        Clear(device, sizeof(PrintingDevice));
        return device;
    }

    public static void PrintingDeviceDestroy(PrintingDevice* device)
    {
        for (int i = 0; i < StringFieldCount; i++)
        {
            CXStringDestroy((CXString*)((byte*)device + 4 * i));
        }
    }

    /// <summary>Looks the IP address (offset 4) up and stores the host name as the DNS name (offset 8).</summary>
    public static bool PrintingDeviceConvertHostNameToDNS(PrintingDevice* device)
    {
        string ip = new string(CXStringPtr((CXString*)((byte*)device + 4)));
        try
        {
            string host = Dns.GetHostEntry(ip).HostName;
            CXStringSet((CXString*)((byte*)device + 8), host);
            return !string.IsNullOrEmpty(host);
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>The maker's devices carry the flag byte at offset 73, set when discovery recognised them.</summary>
    public static bool PrintingDeviceIsObrefenDevice(PrintingDevice* device)
    {
        return *((byte*)device + 73) != 0;
    }

    public static void DeviceDiscoveryDestroy(DeviceDiscovery* discovery)
    {
        Clear(discovery, sizeof(DeviceDiscovery));
    }

    public static void DeviceDiscoveryDiscoverLocalDevices(DeviceDiscovery* discovery)
    {
    }

    public static void DeviceDiscoveryExtendSearchAutomatically(DeviceDiscovery* discovery)
    {
    }

    public static void DeviceDiscoveryShutDown(DeviceDiscovery* discovery)
    {
    }

    public static bool DeviceDiscoveryCanUserAccessInternet()
    {
        return NetworkInterface.GetIsNetworkAvailable();
    }

    public static void ModelsToDiscoverAssign(ModelsToDiscover* target, ModelsToDiscover* source)
    {
        *target = *source;
    }

    public static void ModelsToDiscoverDestroy(ModelsToDiscover* models)
    {
        Clear(models, sizeof(ModelsToDiscover));
    }

    public static void NativeVectorAssign(std.NativeVector* target, std.NativeVector* source)
    {
        *target = *source;
    }

    public static void NativeVectorDestroy(std.NativeVector* vector)
    {
        Clear(vector, sizeof(std.NativeVector));
    }

    public static void XHttpDestroy(XHttp* http)
    {
        Clear(http, sizeof(XHttp));
    }
}
