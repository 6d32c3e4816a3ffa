/*
 * Converts between SecureString values and base64 text of data protected with the Windows data
 * protection API at machine scope. EncryptString turns the secret into UTF-16 bytes, protects them
 * and base64-encodes the result; DecryptString reverses those steps into a read-only SecureString.
 * Machine scope means any account on the same machine can decrypt, while another machine cannot.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace Telrino.TBF.ApiClient.Utilities
{
    public static class SecureUtil
    {
        public static string EncryptString(SecureString input)
        {
            // A null input becomes an empty string here, so it encrypts as empty text.
            byte[] encryptedData = ProtectedData.Protect(Encoding.Unicode.GetBytes(ToInsecureString(input)), null, DataProtectionScope.LocalMachine);
            return Convert.ToBase64String(encryptedData);
        }

        public static SecureString DecryptString(string encryptedData)
        {
            try
            {
                byte[] decryptedData = ProtectedData.Unprotect(Convert.FromBase64String(encryptedData), null, DataProtectionScope.LocalMachine);
                return ToSecureString(Encoding.Unicode.GetString(decryptedData));
            }
            catch
            {
                // Any failure, such as bad base64 or data protected on another machine, yields an
                // empty SecureString that, unlike ToSecureString's result, is still writable.
                return new SecureString();
            }
        }

        public static SecureString ToSecureString(string input)
        {
            SecureString secure = new SecureString();
            foreach (char c in input)
            {
                secure.AppendChar(c);
            }
            // Locks the value against further changes once all characters are in.
            secure.MakeReadOnly();
            return secure;
        }

        public static string ToInsecureString(this SecureString input)
        {
            string returnValue = string.Empty;
            if (input != null)
            {
                IntPtr ptr = Marshal.SecureStringToBSTR(input);
                try
                {
                    returnValue = Marshal.PtrToStringBSTR(ptr);
                }
                finally
                {
                    // Zeroes the native copy before freeing it, even when the conversion throws.
                    Marshal.ZeroFreeBSTR(ptr);
                }
            }
            return returnValue;
        }

    }
}
