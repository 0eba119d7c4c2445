/*
 * Exposes native printer-discovery objects to managed code by holding raw pointers to native
 * records and reading or writing their fields at fixed byte offsets. PrintingDeviceClr turns
 * 4-byte native string slots into managed strings and reads its flag and enum fields by direct
 * memory access. DeviceDiscoveryClr passes native discovery callbacks on to a managed delegate,
 * wrapping each found device pointer. Wrappers that own native memory release it in Dispose, which
 * runs the native destroy routine and then frees the block with the size it was allocated with.
 * Model records compare on five string keys. A module-level uninitializer runs its registered
 * handlers under one lock at domain unload or process exit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security;
using System.Threading;

/// <summary>
/// Opaque 4-byte native string slot; the code here only passes its address to native helpers such
/// as CXStringPtr, CXStringAssign and CXStringDestroy.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=4), NativeCppClass]
internal struct CXString {
	[SpecialName]
	public static unsafe void MarshalCopy(CXString* destination, CXString* source)
	{
		// A null destination makes the copy a no-op; otherwise the native assignment does the
		// work.
		if (destination != null)
		{
			NativeModule.CXStringAssign(destination, source);
		}
	}

	[SpecialName]
	public unsafe static void MarshalDestroy(CXString* target)
	{
		NativeModule.CXStringDestroy(target);
	}
}

namespace CommInterop {
	public class PrintingDeviceClr : IDisposable {
		/// <summary>
		/// Stored as the int at offset 80 of the native record, so member order fixes the values
		/// COLOR_PRINTER = 0, MONO_PRINTER = 1 and COLOR_SUPPORT_UNKNOWN = 2.
		/// </summary>
		public enum ColorSupportClr
		{
			COLOR_PRINTER,
			MONO_PRINTER,
			COLOR_SUPPORT_UNKNOWN
		}

		/// <summary>
		/// Stored as the int at offset 76; DT_USB is 0 and DT_Cloud is 7, so reordering members
		/// changes what native code reads.
		/// </summary>
		public enum DiscoveryTypesClr
		{
			DT_USB,
			DT_Parallel,
			DT_TekDLP,
			DT_SNMPBroadcast,
			DT_SNMPSweep,
			DT_WSD,
			DT_Walkup,
			DT_Cloud
		}

		/// <summary>
		/// Member order fixes the values, from PDL_PS = 0 through PDL_ANY = 4.
		/// </summary>
		public enum PDLsClr
		{
			PDL_PS,
			PDL_PCL,
			PDL_XL,
			PDL_XPS,
			PDL_ANY
		}

		/// <summary>
		/// Points at an 84-byte native record with seventeen string slots at offsets 0 through 64
		/// in steps of 4, bool bytes at 72 and 73, and ints at 76 and 80. It is null after
		/// DestroyNative.
		/// </summary>
		private unsafe PrintingDevice* m_poPrintingDevice;

		/// <summary>
		/// Wraps an existing native device without copying it; disposing this wrapper destroys and
		/// frees that record with the 84-byte size, as if this object had allocated it.
		/// </summary>
		public unsafe PrintingDeviceClr(PrintingDevice* pDevice)
		{
			m_poPrintingDevice = pDevice;
		}

		public unsafe PrintingDeviceClr()
		{
			// Allocates the raw 84-byte block first, then runs the native constructor inside it.
			PrintingDevice* memory = (PrintingDevice*)NativeModule.OperatorNew(84u);
			// Set only once construction returns; if PrintingDeviceConstruct throws, the finally
			// block frees the raw block so it is not leaked.
			bool constructed = false;
			PrintingDevice* device;
			try
			{
				if (memory != null)
				{
					device = NativeModule.PrintingDeviceConstruct(memory);
				}
				else
				{
					// A failed allocation leaves the wrapper holding null, which IsNotNull reports
					// as false.
					device = null;
				}
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					NativeModule.OperatorDelete(memory, 84u);
				}
			}
			this.m_poPrintingDevice = device;
		}

		private unsafe void DestroyNative()
		{
			// Destroys, then frees with the same 84-byte size used by the constructor; clearing
			// the field afterwards makes a second call do nothing.
			PrintingDevice* device = this.m_poPrintingDevice;
			if (device != null)
			{
				NativeModule.PrintingDeviceDestroy(device);
				NativeModule.OperatorDelete(device, 84u);
			}
			this.m_poPrintingDevice = null;
		}

		/// <summary>
		/// The U1 marshalling on these bool returns matches a one-byte native bool.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool ConvertHostNameToDNSClr()
		{
			return NativeModule.PrintingDeviceConvertHostNameToDNS(this.m_poPrintingDevice);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool IsObrefenDeviceClr()
		{
			return NativeModule.PrintingDeviceIsObrefenDevice(this.m_poPrintingDevice);
		}

		public unsafe string GetManufacturer()
		{
			// The manufacturer slot sits at offset 0, so the record pointer itself is cast to the
			// slot; CXStringPtr gives a null-terminated character pointer that new string copies
			// into a managed string.
			return new string(NativeModule.CXStringPtr((CXString*)this.m_poPrintingDevice));
		}

		public unsafe string GetIPAddress()
		{
			// Each getter below reads the slot 4 bytes past the previous one: IP address at 4, DNS
			// name at 8, and so on up to the USB PnP id at 64.
			return new string(NativeModule.CXStringPtr((CXString*)((byte*)this.m_poPrintingDevice + 4)));
		}

		public unsafe string GetDNSName()
		{
			return new string(NativeModule.CXStringPtr((CXString*)((byte*)this.m_poPrintingDevice + 8)));
		}

		public unsafe string GetNetworkMask()
		{
			return new string(NativeModule.CXStringPtr((CXString*)((byte*)this.m_poPrintingDevice + 12)));
		}

		/// <summary>
		/// Reads the router field at offset 16.
		/// </summary>
		public unsafe string GetRouter()
		{
			return new string(NativeModule.CXStringPtr((CXString*)((byte*)this.m_poPrintingDevice + 16)));
		}

		public unsafe string GetName()
		{
			return new string(NativeModule.CXStringPtr((CXString*)((byte*)this.m_poPrintingDevice + 20)));
		}

		public unsafe string GetCustomName()
		{
			return new string(NativeModule.CXStringPtr((CXString*)((byte*)this.m_poPrintingDevice + 24)));
		}

		public unsafe string GetProduct()
		{
			return new string(NativeModule.CXStringPtr((CXString*)((byte*)this.m_poPrintingDevice + 28)));
		}

		public unsafe string GetLocation()
		{
			return new string(NativeModule.CXStringPtr((CXString*)((byte*)this.m_poPrintingDevice + 32)));
		}

		public unsafe string GetContact()
		{
			return new string(NativeModule.CXStringPtr((CXString*)((byte*)this.m_poPrintingDevice + 36)));
		}

		public unsafe string GetDeviceId()
		{
			return new string(NativeModule.CXStringPtr((CXString*)((byte*)this.m_poPrintingDevice + 40)));
		}

		public unsafe string GetAuthorizedUser()
		{
			return new string(NativeModule.CXStringPtr((CXString*)((byte*)this.m_poPrintingDevice + 44)));
		}

		public unsafe string GetExpiration()
		{
			return new string(NativeModule.CXStringPtr((CXString*)((byte*)this.m_poPrintingDevice + 48)));
		}

		public unsafe string GetSysObjId()
		{
			return new string(NativeModule.CXStringPtr((CXString*)((byte*)this.m_poPrintingDevice + 52)));
		}

		public unsafe string GetUsbVendorId()
		{
			return new string(NativeModule.CXStringPtr((CXString*)((byte*)this.m_poPrintingDevice + 56)));
		}

		public unsafe string GetUsbProductId()
		{
			return new string(NativeModule.CXStringPtr((CXString*)((byte*)this.m_poPrintingDevice + 60)));
		}

		public unsafe string GetUsbPnpId()
		{
			return new string(NativeModule.CXStringPtr((CXString*)((byte*)this.m_poPrintingDevice + 64)));
		}

		/// <summary>
		/// Writes one byte at offset 72; GetPhaserDrive reads it back and treats any non-zero byte
		/// as true.
		/// </summary>
		public unsafe void SetPhaserDrive([MarshalAs(UnmanagedType.U1)] bool bPhaserDrive)
		{
			*(bool*)((byte*)this.m_poPrintingDevice + 72) = bPhaserDrive;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool GetPhaserDrive()
		{
			return *((byte*)this.m_poPrintingDevice + 72) != 0;
		}

		/// <summary>
		/// This flag has its own byte at offset 73. The setter and GetIsObrefenDevice touch that
		/// stored byte directly, while IsObrefenDeviceClr asks native code instead.
		/// </summary>
		public unsafe void SetIsObrefenDevice([MarshalAs(UnmanagedType.U1)] bool bIsObrefenDevice)
		{
			*(bool*)((byte*)this.m_poPrintingDevice + 73) = bIsObrefenDevice;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool GetIsObrefenDevice()
		{
			return *((byte*)this.m_poPrintingDevice + 73) != 0;
		}

		/// <summary>
		/// Stores the enum's int value at offset 76 with no range check; reading it back casts the
		/// int, so an unnamed value written by native code comes back as an unnamed enum value.
		/// </summary>
		public unsafe void SetMethodOfDiscovery(PrintingDeviceClr.DiscoveryTypesClr eMethodOfDiscovery)
		{
			*(int*)((byte*)this.m_poPrintingDevice + 76) = (int)eMethodOfDiscovery;
		}

		public unsafe PrintingDeviceClr.DiscoveryTypesClr GetMethodOfDiscovery()
		{
			return (PrintingDeviceClr.DiscoveryTypesClr)(*(int*)((byte*)this.m_poPrintingDevice + 76));
		}

		/// <summary>
		/// Same pattern at offset 80 for colour support.
		/// </summary>
		public unsafe void SetColorSupport(PrintingDeviceClr.ColorSupportClr eColorSupport)
		{
			*(int*)((byte*)this.m_poPrintingDevice + 80) = (int)eColorSupport;
		}

		public unsafe PrintingDeviceClr.ColorSupportClr GetColorSupport()
		{
			return (PrintingDeviceClr.ColorSupportClr)(*(int*)((byte*)this.m_poPrintingDevice + 80));
		}

		/// <summary>
		/// An instance method, not a static operator, so callers invoke it explicitly. Two devices
		/// are equal when their IP address (offset 4) and name (offset 20) match; all other fields
		/// are ignored.
		/// </summary>
		[SpecialName]
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool op_Equality(PrintingDeviceClr kroRightHandSide)
		{
			bool equal;
			// The right-hand address is read first, and names are read only when the addresses
			// match. Example: same address but names A and B gives false.
			string rightAddress = new string(NativeModule.CXStringPtr((CXString*)((byte*)kroRightHandSide.m_poPrintingDevice + 4)));
			equal = false;
			if (new string(NativeModule.CXStringPtr((CXString*)((byte*)this.m_poPrintingDevice + 4))) == rightAddress)
			{
				string rightName = new string(NativeModule.CXStringPtr((CXString*)((byte*)kroRightHandSide.m_poPrintingDevice + 20)));
				if (new string(NativeModule.CXStringPtr((CXString*)((byte*)this.m_poPrintingDevice + 20))) == rightName)
				{
					equal = true;
				}
			}
			return equal;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool IsNotNull()
		{
			// True only while a native record is held; false after Dispose or when allocation
			// returned null.
			return (this.m_poPrintingDevice != null);
		}

		/// <summary>
		/// Native memory is released only on the disposing path; a call with false releases
		/// nothing.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.DestroyNative();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	/// <summary>
	/// A plain record of five public strings. The comparisons below call methods on the left side's
	/// fields, so a null field there throws.
	/// </summary>
	public class ModelToDiscoverClr {
		public string m_sModelName;

		public string m_sUsbPnpId;

		public string m_sUsbVendorId;

		public string m_sUsbProductId;

		public string m_SysObjId;

		[SpecialName]
		[return: MarshalAs(UnmanagedType.U1)]
		public bool op_Equality(ModelToDiscoverClr kroRightHandSide)
		{
			// String.Equals is ordinal and case-sensitive; the && chain stops at the first
			// mismatching field.
			return (this.m_sModelName.Equals(kroRightHandSide.m_sModelName) && this.m_sUsbPnpId.Equals(kroRightHandSide.m_sUsbPnpId) && this.m_sUsbVendorId.Equals(kroRightHandSide.m_sUsbVendorId) && this.m_sUsbProductId.Equals(kroRightHandSide.m_sUsbProductId) && this.m_SysObjId.Equals(kroRightHandSide.m_SysObjId));
		}

		[SpecialName]
		[return: MarshalAs(UnmanagedType.U1)]
		public bool op_LessThan(ModelToDiscoverClr kroRightHandSide)
		{
			// Lexicographic order by model name, then PnP id, vendor id, product id and SysObjId,
			// using culture-sensitive CompareTo, unlike the ordinal Equals used for equality.
			// Example: equal names with PnP ids A and B gives true whatever the later fields hold.
			if (this.m_sModelName.CompareTo(kroRightHandSide.m_sModelName) < 0)
			{
				return true;
			}
			if (kroRightHandSide.m_sModelName.CompareTo(this.m_sModelName) < 0)
			{
				return false;
			}
			if (this.m_sUsbPnpId.CompareTo(kroRightHandSide.m_sUsbPnpId) < 0)
			{
				return true;
			}
			if (kroRightHandSide.m_sUsbPnpId.CompareTo(this.m_sUsbPnpId) < 0)
			{
				return false;
			}
			if (this.m_sUsbVendorId.CompareTo(kroRightHandSide.m_sUsbVendorId) < 0)
			{
				return true;
			}
			if (kroRightHandSide.m_sUsbVendorId.CompareTo(this.m_sUsbVendorId) < 0)
			{
				return false;
			}
			if (this.m_sUsbProductId.CompareTo(kroRightHandSide.m_sUsbProductId) < 0)
			{
				return true;
			}
			if (kroRightHandSide.m_sUsbProductId.CompareTo(this.m_sUsbProductId) < 0)
			{
				return false;
			}
			// When the last key is equal or greater the method returns false, so a record is never
			// less than itself.
			if (this.m_SysObjId.CompareTo(kroRightHandSide.m_SysObjId) < 0)
			{
				return true;
			}
			kroRightHandSide.m_SysObjId.CompareTo(this.m_SysObjId);
			return false;
		}
	}

	[DefaultMember("Item")]
	public class ModelsToDiscoverClr : List<ModelToDiscoverClr> {
		/// <summary>
		/// A linear scan per add, so adding n models costs on the order of n squared comparisons.
		/// Duplicates are judged on the same five fields as op_Equality, checked in a different
		/// order.
		/// </summary>
		public void AddModelIfUniqueClr(ModelToDiscoverClr rModelToAdd)
		{
			foreach (ModelToDiscoverClr modelToDiscoverClr in this)
			{
				if (modelToDiscoverClr.m_sModelName.Equals(rModelToAdd.m_sModelName) && modelToDiscoverClr.m_sUsbPnpId.Equals(rModelToAdd.m_sUsbPnpId) && modelToDiscoverClr.m_sUsbProductId.Equals(rModelToAdd.m_sUsbProductId) && modelToDiscoverClr.m_sUsbVendorId.Equals(rModelToAdd.m_sUsbVendorId) && modelToDiscoverClr.m_SysObjId.Equals(rModelToAdd.m_SysObjId))
				{
					// A duplicate is dropped silently and the earlier entry stays where it is.
					return;
				}
			}
			base.Add(rModelToAdd);
		}
	}

	public class DeviceDiscoveryClr : IDisposable {
		/// <summary>
		/// Native-shaped signature with raw pointers; DiscoveryCallback matches it and forwards to
		/// the managed form below.
		/// </summary>
		public unsafe delegate void DiscoveryCallbackDelegate(DeviceDiscoveryClr.DiscoveryCallbackTypeClr eType, PrintingDevice* pDeviceFound, void* pVoid);

		public delegate void DiscoveryCallbackDelegateClr(DeviceDiscoveryClr.DiscoveryCallbackTypeClr eType, PrintingDeviceClr pDeviceFound, IntPtr pVoid);

		public enum DiscoveryCallbackTypeClr
		{
			DEVICES_FOUND,
			DISCOVERY_COMPLETE,
			WALKUP_DEVICES_FOUND
		}

		/// <summary>
		/// Points at a 104-byte native discovery object, released by DestroyNative.
		/// </summary>
		private unsafe DeviceDiscovery* m_poDeviceDiscovery;

		private DeviceDiscoveryClr.DiscoveryCallbackDelegateClr m_oDeviceDiscoveryCallbackDelegateClr;

		private DeviceDiscoveryClr.DiscoveryCallbackDelegate m_oDeviceDiscoveryCallbackDelegate;

		/// <summary>
		/// Wraps the found device pointer without copying it and passes pVoid on as an IntPtr.
		/// Disposing that wrapper destroys and frees the native device. The call throws if no
		/// managed handler is stored.
		/// </summary>
		public unsafe void DiscoveryCallback(DeviceDiscoveryClr.DiscoveryCallbackTypeClr eType, PrintingDevice* pDeviceFound, void* pVoid)
		{
			this.m_oDeviceDiscoveryCallbackDelegateClr(eType, new PrintingDeviceClr(pDeviceFound), new IntPtr(pVoid));
		}

		private unsafe void DestroyNative()
		{
			// Destroys, frees 104 bytes, then clears the field so repeated calls do nothing.
			DeviceDiscovery* discovery = this.m_poDeviceDiscovery;
			if (discovery != null)
			{
				NativeModule.DeviceDiscoveryDestroy(discovery);
				NativeModule.OperatorDelete(discovery, 104u);
			}
			this.m_poDeviceDiscovery = null;
		}

		public unsafe void DiscoverLocalDevicesClr()
		{
			NativeModule.DeviceDiscoveryDiscoverLocalDevices(this.m_poDeviceDiscovery);
		}

		public unsafe void ExtendSearchAutomaticallyClr()
		{
			// Unlike DiscoverLocalDevicesClr and ShutDownClr, this method skips the native call
			// when no discovery object is held.
			DeviceDiscovery* discovery = this.m_poDeviceDiscovery;
			if (discovery != null)
			{
				NativeModule.DeviceDiscoveryExtendSearchAutomatically(discovery);
			}
		}

		public unsafe void ShutDownClr()
		{
			NativeModule.DeviceDiscoveryShutDown(this.m_poDeviceDiscovery);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool CanUserAccessInternet()
		{
			// Static, so it needs no discovery object.
			return NativeModule.DeviceDiscoveryCanUserAccessInternet();
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.DestroyNative();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}

/// <summary>
/// A 12-byte opaque native container; copying goes to a native assignment and is skipped for a null
/// destination, and destroying goes to a native routine.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=12), NativeCppClass]
internal struct ModelsToDiscover {
	[SpecialName]
	public unsafe static void MarshalCopy(ModelsToDiscover* destination, ModelsToDiscover* source)
	{
		if (destination != null)
		{
			NativeModule.ModelsToDiscoverAssign(destination, source);
		}
	}

	[SpecialName]
	public unsafe static void MarshalDestroy(ModelsToDiscover* target)
	{
		NativeModule.ModelsToDiscoverDestroy(target);
	}
}

namespace std {
	/// <summary>
	/// Same copy and destroy pattern as ModelsToDiscover, for another 12-byte native block.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size=12), NativeCppClass]
	internal struct NativeVector {
		[SpecialName]
		public unsafe static void MarshalCopy(NativeVector* destination, NativeVector* source)
		{
			if (destination != null)
			{
				NativeModule.NativeVectorAssign(destination, source);
			}
		}

		[SpecialName]
		public unsafe static void MarshalDestroy(NativeVector* target)
		{
			NativeModule.NativeVectorDestroy(target);
		}
	}
}

namespace CommInterop {
	public class SNMPTransactionClr {
	}

	public class XHttpClr : IDisposable {
		/// <summary>
		/// Owns a native object that DestroyNative frees as a 28-byte block; when none is held,
		/// Dispose does nothing.
		/// </summary>
		private unsafe XHttp* m_poXHttp;

		private unsafe void DestroyNative()
		{
			XHttp* http = this.m_poXHttp;
			if (http != null)
			{
				NativeModule.XHttpDestroy(http);
				NativeModule.OperatorDelete(http, 28u);
			}
			this.m_poXHttp = null;
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.DestroyNative();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}

namespace CrtImplementationDetails {
	/// <summary>
	/// Serializable exception for a failed load of the native module; Nested is the message text
	/// for a second failure raised while handling the first.
	/// </summary>
	[Serializable]
	internal class ModuleLoadException : Exception {
		public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

		protected ModuleLoadException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public ModuleLoadException(string message, Exception innerException) : base(message, innerException)
		{
		}

		public ModuleLoadException(string message) : base(message)
		{
		}
	}

	[Serializable]
	internal class ModuleLoadExceptionHandlerException : ModuleLoadException {
		/// <summary>
		/// Placeholders are 0 for the type, 1 for the message, 2 for the primary (inner) exception
		/// text and 3 for the nested exception text.
		/// </summary>
		private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

		private Exception nestedExceptionValue;

		public Exception NestedException
		{
			get
			{
				return this.nestedExceptionValue;
			}
			set
			{
				this.nestedExceptionValue = value;
			}
		}

		protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Restores the value GetObjectData stores under the same key, so the two key strings
			// must stay identical.
			this.NestedException = (Exception)info.GetValue("NestedException", typeof(Exception));
		}

		public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
		{
			this.NestedException = nestedException;
		}

		public override string ToString()
		{
			string primaryText;
			// A missing inner or nested exception shows as an empty section rather than failing.
			if (this.InnerException != null)
			{
				primaryText = this.InnerException.ToString();
			}
			else
			{
				primaryText = string.Empty;
			}
			string nestedText;
			if (this.NestedException != null)
			{
				nestedText = this.NestedException.ToString();
			}
			else
			{
				nestedText = string.Empty;
			}
			object[] formatArguments = new object[4];
			// Index 0 is the runtime type, so a subclass prints its own name.
			formatArguments[0] = base.GetType();
			string messageText;
			if (this.Message != null)
			{
				messageText = this.Message;
			}
			else
			{
				messageText = string.Empty;
			}
			formatArguments[1] = messageText;
			string primaryArgument;
			if (primaryText != null)
			{
				primaryArgument = primaryText;
			}
			else
			{
				primaryArgument = string.Empty;
			}
			formatArguments[2] = primaryArgument;
			string nestedArgument;
			if (nestedText != null)
			{
				nestedArgument = nestedText;
			}
			else
			{
				nestedArgument = string.Empty;
			}
			formatArguments[3] = nestedArgument;
			return string.Format(formatString, formatArguments);
		}

		[SecurityCritical]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Adds the nested exception after the base fields, under the key the serialization
			// constructor reads.
			info.AddValue("NestedException", this.NestedException, typeof(Exception));
		}
	}

	/// <summary>
	/// Handlers are kept on a Stack, which enumerates from the top, so the most recently added
	/// handler runs first at unload.
	/// </summary>
	internal class ModuleUninitializer : Stack {
		/// <summary>
		/// Shared by AddHandler and SingletonDomainUnload, so registration cannot interleave with
		/// the unload run.
		/// </summary>
		private static object @lock;

		internal static ModuleUninitializer _ModuleUninitializer;

		[SecuritySafeCritical]
		internal void AddHandler(EventHandler handler)
		{
			bool lockTaken = false;
			// Sets up a constrained region so the lock is released even if an asynchronous
			// exception arrives between Enter and lockTaken being set.
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				RuntimeHelpers.PrepareConstrainedRegions();
				// Enter sets lockTaken itself, so the finally block exits only if the lock was
				// actually acquired.
				Monitor.Enter(ModuleUninitializer.@lock, ref lockTaken);
				// Prepares the handler in advance so it can run inside the constrained region of
				// the unload path.
				RuntimeHelpers.PrepareDelegate(handler);
				this.Push(handler);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(ModuleUninitializer.@lock);
				}
			}
		}

		[SecurityCritical]
		static ModuleUninitializer()
		{
			// The lock is created before the singleton because the constructor subscribes a
			// handler that takes this lock when it runs.
			ModuleUninitializer.@lock = new object();
			ModuleUninitializer._ModuleUninitializer = new ModuleUninitializer();
		}

		[SecuritySafeCritical]
		private ModuleUninitializer()
		{
			EventHandler value = new EventHandler(this.SingletonDomainUnload);
			// Subscribing to both events covers both a domain unload and process exit.
			AppDomain.CurrentDomain.DomainUnload += value;
			AppDomain.CurrentDomain.ProcessExit += value;
		}

		[SecurityCritical, PrePrepareMethod]
		private void SingletonDomainUnload(object source, EventArgs arguments)
		{
			bool lockTaken = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				RuntimeHelpers.PrepareConstrainedRegions();
				Monitor.Enter(ModuleUninitializer.@lock, ref lockTaken);
				// Calls each handler with the original event source and arguments. An exception
				// from one handler stops the remaining ones, but the finally blocks still dispose
				// the enumerator and release the lock.
				IEnumerator enumerator = this.GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						((EventHandler)enumerator.Current).Invoke(source, arguments);
					}
				}
				finally
				{
					IDisposable disposable = enumerator as IDisposable;
					if (disposable != null)
					{
						disposable.Dispose();
					}
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(ModuleUninitializer.@lock);
				}
			}
		}
	}
}
