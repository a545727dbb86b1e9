using System;
using System.Collections.Generic;
using System.Text;

namespace Asn1Support.Asn1
{
    /// <summary>
    /// Universal tags of the DER elements the device manager exchange uses.
    /// </summary>
    public enum Asn1DataType : byte
    {
        Integer = 0x02,
        OctetString = 0x04,
        Null = 0x05,
        Sequence = 0x30,
    }

    /// <summary>
    /// DER encoder. Strings go on the wire as UTF-8 octet strings, as BerConverter's "s" writes
    /// them.
    /// </summary>
    public static class Asn1Encoder
    {
        public static byte[] EncodeInteger(int value)
        {
            // Big-endian two's complement, without the leading bytes that only repeat the sign.
            byte[] bytes = BitConverter.GetBytes(value);
            Array.Reverse(bytes);
            int start = 0;
            while (start < bytes.Length - 1 &&
                   ((bytes[start] == 0x00 && (bytes[start + 1] & 0x80) == 0) ||
                    (bytes[start] == 0xFF && (bytes[start + 1] & 0x80) != 0)))
            {
                start++;
            }
            byte[] contents = new byte[bytes.Length - start];
            Array.Copy(bytes, start, contents, 0, contents.Length);
            return Encode(Asn1DataType.Integer, contents);
        }

        public static byte[] EncodeString(string value)
        {
            return EncodeOctets(Encoding.UTF8.GetBytes(value ?? string.Empty));
        }

        public static byte[] EncodeOctets(byte[] value)
        {
            return Encode(Asn1DataType.OctetString, value ?? new byte[0]);
        }

        /// <summary>Wraps the already encoded elements in one element of the given type.</summary>
        public static byte[] GenASN1DEREncoding(Asn1DataType type, byte[][] elements)
        {
            List<byte> contents = new List<byte>();
            foreach (byte[] element in elements)
            {
                contents.AddRange(element);
            }
            return Encode(type, contents.ToArray());
        }

        private static byte[] Encode(Asn1DataType type, byte[] contents)
        {
            List<byte> res = new List<byte>();
            res.Add((byte)type);
            if (contents.Length < 0x80)
            {
                res.Add((byte)contents.Length);
            }
            else
            {
                // Long form: 0x80 plus the count of length bytes, then the length big-endian.
                List<byte> length = new List<byte>();
                for (int n = contents.Length; n > 0; n >>= 8)
                {
                    length.Insert(0, (byte)(n & 0xFF));
                }
                res.Add((byte)(0x80 | length.Count));
                res.AddRange(length);
            }
            res.AddRange(contents);
            return res.ToArray();
        }
    }

    /// <summary>
    /// DER decoder. Each call reads the first element of its input and returns the bytes after it.
    /// </summary>
    public static class Asn1Decoder
    {
        /// <summary>
        /// Reads one element: its tag into type and its contents into contents. An input too short
        /// for an element leaves both as they are and returns an empty array.
        /// </summary>
        public static byte[] GenASN1DERDecoding(byte[] bytes, ref Asn1DataType type, ref byte[] contents)
        {
            if (bytes == null || bytes.Length < 2)
                return new byte[0];

            int pos = 1;
            int length = bytes[pos++];
            if ((length & 0x80) != 0)
            {
                int count = length & 0x7F;
                if (count > 4 || pos + count > bytes.Length)
                    return new byte[0];
                length = 0;
                for (int i = 0; i < count; i++)
                {
                    length = (length << 8) | bytes[pos++];
                }
            }
            if (length < 0 || pos + length > bytes.Length)
                return new byte[0];

            type = (Asn1DataType)bytes[0];
            contents = new byte[length];
            Array.Copy(bytes, pos, contents, 0, length);

            byte[] remaining = new byte[bytes.Length - pos - length];
            Array.Copy(bytes, pos + length, remaining, 0, remaining.Length);
            return remaining;
        }

        public static byte[] DecodeInteger(byte[] bytes, ref int value)
        {
            Asn1DataType type = Asn1DataType.Null;
            byte[] contents = null;
            byte[] remaining = GenASN1DERDecoding(bytes, ref type, ref contents);
            if (type == Asn1DataType.Integer && contents != null && contents.Length > 0)
            {
                // Sign-extend from the first byte.
                int res = (contents[0] & 0x80) != 0 ? -1 : 0;
                foreach (byte b in contents)
                {
                    res = (res << 8) | b;
                }
                value = res;
            }
            return remaining;
        }

        public static byte[] DecodeString(byte[] bytes, ref string value)
        {
            byte[] octets = null;
            byte[] remaining = DecodeOctets(bytes, ref octets);
            if (octets != null)
            {
                value = Encoding.UTF8.GetString(octets);
            }
            return remaining;
        }

        public static byte[] DecodeOctets(byte[] bytes, ref byte[] value)
        {
            Asn1DataType type = Asn1DataType.Null;
            byte[] contents = null;
            byte[] remaining = GenASN1DERDecoding(bytes, ref type, ref contents);
            if (type == Asn1DataType.OctetString)
            {
                value = contents;
            }
            return remaining;
        }
    }
}
