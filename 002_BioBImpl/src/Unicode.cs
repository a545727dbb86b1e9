/*
 * Converts between .NET strings and native zero-terminated wide strings. On Unix these are 4-byte
 * UTF-32 units; on other platforms they are 2-byte UTF-16 units. Both directions use little-endian
 * encoding without a byte-order mark.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace BioBImpl
{
    internal class Unicode
    {
        private Unicode()
        {
        }
        /// <summary>
        /// A zero pointer gives an empty string rather than null.
        /// </summary>
        internal static string PtrToStringUni(IntPtr ptr)
        {
            OperatingSystem os = Environment.OSVersion;

            if (ptr == IntPtr.Zero)
            {
                return String.Empty;
            }
            else
            {
                if (os.Platform == PlatformID.Unix)
                {
                    //get the length of the string.
                    int stringLength = 0;

                    //no more than 64k bytes.
                    while ((Marshal.ReadInt32(ptr, stringLength) != 0) && (stringLength < 65535))
                    {
                        stringLength = stringLength + 4;
                    }

                    // If no terminator is found before the byte limit, stringLength reaches 65536
                    // and an empty string is returned.
                    if (stringLength < 65535)
                    {
                        //create a buffer of that size.
                        byte[] bytes = new byte[stringLength];

                        //copy from the unmanaged buffer
                        Marshal.Copy(ptr, bytes, 0, bytes.Length);

                        // The third argument makes invalid code points throw instead of being
                        // replaced.
                        UTF32Encoding enc = new UTF32Encoding(false, false, true);
                        return enc.GetString(bytes);
                    }
                    else
                    {
                        return String.Empty;
                    }
                }
                else
                {
                    return Marshal.PtrToStringUni(ptr);
                }
            }
        }

        internal static byte[] StringUniToBytes(string text)
        {
            byte[] ret = null;
            OperatingSystem os = Environment.OSVersion;
            // Null or empty text returns null, not a buffer holding only a terminator.
            if (!String.IsNullOrEmpty(text))
            {
                if (os.Platform == PlatformID.Unix)
                {
                    UTF32Encoding enc = new UTF32Encoding(false, false, true);

                    // The extra four bytes stay zero and act as the terminator. Example: "AB"
                    // needs 12 bytes. Surrogate pairs take one unit for two chars, leaving spare
                    // zero bytes at the end.
                    ret = new byte[text.Length * 4 + 4];

                    enc.GetBytes(text, 0, text.Length, ret, 0);
                }
                else
                {
                    UnicodeEncoding enc = new UnicodeEncoding(false, false, true);

                    // Example: "AB" needs 6 bytes, and the last two stay zero as the terminator.
                    ret = new byte[text.Length * 2 + 2];

                    enc.GetBytes(text, 0, text.Length, ret, 0);
                }
            }

            return ret;
        }
    }
}
