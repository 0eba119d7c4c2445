/*
 * Wrapper that calculates a hash using the native Win32 Crypt APIs.
 */

using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;

namespace Obrefen.Telemetry
{
    internal class WincryptDlls
    {

        /// <summary>
        /// Flag and algorithm values passed to the CryptoAPI calls below; CALG_MD5 selects MD5.
        /// </summary>
        private const uint PROV_RSA_FULL = 0x00000001;
        private const uint CRYPT_VERIFYCONTEXT = 0xF0000000;
        private const uint CRYPT_MACHINE_KEYSET = 0x00000020;
        private const uint CRYPT_NEWKEYSET = 0x00000008;
        private const uint CALG_MD5 = 0x00008003;
        private const int HP_HASHVAL = 0x0002;


        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CryptAcquireContext(out IntPtr hProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags);
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CryptDestroyHash(IntPtr hHash);
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CryptCreateHash(IntPtr hProv, uint algId, IntPtr hKey, uint dwFlags, out IntPtr phHash);
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CryptHashData(IntPtr hHash, byte[] pbData, int dwDataLen, uint dwFlags);
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CryptGetHashParam(IntPtr hHash, int dwParam, byte[] pbData, ref int dwDataLen, Int32 dwFlags);
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CryptReleaseContext(IntPtr hProv, uint dwFlags);


        /// <summary>
        /// Error code meaning the key container is missing; GetHash retries with CRYPT_NEWKEYSET
        /// only on this code.
        /// </summary>
        private const uint NTE_BAD_KEYSET = 0x80090016;

        /// <summary>
        /// Returns true with the 16-byte MD5 digest formatted in GUID-style groups, such as
        /// "0123abcd-ef01-2345-6789-abcdef012345". On any failed call it returns false and pOutput
        /// stays empty.
        /// </summary>
        public static bool GetHash(string pInput, out string pOutput)
        { // For Computing hash
            IntPtr hProv;
            IntPtr hHash;
            // Oversized buffer; len starts at 16 and tells CryptGetHashParam the usable size, then
            // receives the digest length.
            byte[] hash = new byte[127];
            int len = 16;

            // Encoding.Default makes the bytes, and so the hash, depend on the system code page
            // for non-ASCII input.
            byte[] input = Encoding.Default.GetBytes(pInput);
            pOutput = String.Empty;

            // A verify context needs no stored key pair, which is enough for hashing.
            if (!WincryptDlls.CryptAcquireContext(out hProv, null, null, WincryptDlls.PROV_RSA_FULL, WincryptDlls.CRYPT_VERIFYCONTEXT | WincryptDlls.CRYPT_MACHINE_KEYSET))
            {
                if ((uint)Marshal.GetLastWin32Error() == NTE_BAD_KEYSET)
                {
                    if (!WincryptDlls.CryptAcquireContext(out hProv, null, null, WincryptDlls.PROV_RSA_FULL, WincryptDlls.CRYPT_NEWKEYSET))
                        return false;
                }
                else return false;
            }


            // The provider must be released on this path because no hash handle exists yet.
            if (!WincryptDlls.CryptCreateHash(hProv, WincryptDlls.CALG_MD5, IntPtr.Zero, 0, out hHash))
            {
                WincryptDlls.CryptReleaseContext(hProv, 0);
                return false;
            }

            // Hashing and reading the digest share one cleanup path that destroys the hash and
            // releases the provider.
            if (!WincryptDlls.CryptHashData(hHash, input, input.Length, 0) ||
                !WincryptDlls.CryptGetHashParam(hHash, WincryptDlls.HP_HASHVAL, hash, ref len, 0))
            {
                WincryptDlls.CryptDestroyHash(hHash);
                WincryptDlls.CryptReleaseContext(hProv, 0);
                return false;
            }

            StringBuilder s = new StringBuilder();

            for (int i = 0; i < len; i++)
            {

                // Hyphens go before bytes 4, 6, 8 and 10, giving hex groups of 8-4-4-4-12
                // characters for a 16-byte digest.
                switch (i)
                {
                    case 4:
                    case 6:
                    case 8:
                    case 10:
                        s.Append("-");
                        break;
                    default:
                        break;
                }
                s.Append(hash[i].ToString("x2"));
            }


            if (!WincryptDlls.CryptDestroyHash(hHash))
                return false;

            if ((hProv != IntPtr.Zero) && (!WincryptDlls.CryptReleaseContext(hProv, 0)))
                return false;
            // pOutput is set only after both handles are released successfully.
            pOutput = s.ToString();
            return true;
        }


    }
}
