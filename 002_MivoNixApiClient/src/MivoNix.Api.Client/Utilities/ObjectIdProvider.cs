using MongoDB.Bson;
using MivoNix.Api.Client.Abstractions;
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace MivoNix.Api.Client.Utilities
{
    public class ObjectIdProvider : IEntityIdProvider
    {
        /// <summary>
        /// Returns a MongoDB ObjectId as a 24-character hex string.
        /// </summary>
        public string GenerateNewId()
        {
            return ObjectId.GenerateNewId().ToString();
        }
    }

    public static class Security
    {
        
            /// <summary>
            ///     Converts a SecureString to an ordinary string.
            /// </summary>
            /// <param name="value">The SecureString to convert.</param>
            /// <returns>The string.</returns>
            public static string SecureStringToString(this SecureString value)
            {
                // Starts at zero so the finally block has a defined pointer even if the allocation
                // itself throws.
                var valuePtr = IntPtr.Zero;
                try
                {
                    valuePtr = Marshal.SecureStringToGlobalAllocUnicode(value);
                    return Marshal.PtrToStringUni(valuePtr);
                }
                finally
                {
                    // Zeroes the unmanaged copy before freeing it. The returned managed string is
                    // an ordinary copy and is not wiped.
                    Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
                }
            }

            /// <summary>
            ///     Converts a string to a SecureString.
            /// </summary>
            /// <param name="value">The string to convert.</param>
            /// <returns>The SecureString.</returns>
            public static SecureString ToSecureString(this string value)
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));

                // The result is not made read-only, and the caller owns and disposes it. An empty
                // input gives an empty SecureString.
                var secureString = new SecureString();
                foreach (var c in value.ToCharArray())
                    secureString.AppendChar(c);
                return secureString;
            }

            /// <summary>
            /// Compare the content of a SecureString to an other
            /// </summary>
            /// <param name="ss1">The secure string 1 to compare.</param>
            /// <param name="ss2">The secure string 2 to compare.</param>
            /// <returns>true if ss1 and ss2 are identicals</returns>
            public static bool IsEqualTo(this SecureString ss1, SecureString ss2)
            {
                IntPtr bstr1 = IntPtr.Zero;
                IntPtr bstr2 = IntPtr.Zero;
                try
                {
                    bstr1 = Marshal.SecureStringToBSTR(ss1);
                    bstr2 = Marshal.SecureStringToBSTR(ss2);
                    // The four bytes before a BSTR hold its length in bytes, not characters. For
                    // example, "abc" gives 6, and the loop compares raw bytes.
                    int length1 = Marshal.ReadInt32(bstr1, -4);
                    int length2 = Marshal.ReadInt32(bstr2, -4);
                    if (length1 == length2)
                    {
                        for (int x = 0; x < length1; ++x)
                        {
                            byte b1 = Marshal.ReadByte(bstr1, x);
                            byte b2 = Marshal.ReadByte(bstr2, x);
                            if (b1 != b2) return false;
                        }
                    }
                    else return false;
                    return true;
                }
                finally
                {
                    // Either pointer can still be zero if a conversion threw, so each one is
                    // checked before it is freed.
                    if (bstr2 != IntPtr.Zero) Marshal.ZeroFreeBSTR(bstr2);
                    if (bstr1 != IntPtr.Zero) Marshal.ZeroFreeBSTR(bstr1);
                }
            }
    }
}
