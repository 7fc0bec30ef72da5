/*
 * Decodes the text and bytes of QR payloads: Base64 and Base32 text become byte arrays, and a
 * MsgPack serializer unpacks those bytes into one object.
 */
using System;
using System.Collections.Generic;
using MsgPack.Serialization;

namespace Telvevan.Common.QRCoder
{
    /// <summary>
    /// Objects packed by MsgPack.Cli.
    /// </summary>
    public class MsgPackCliSerializer : IBinarySerializer
    {
        public T Deserialize<T>(byte[] data) => MessagePackSerializer.Get<T>().UnpackSingleObject(data);
    }

    public class Base64Converter : IStringBytesConverter
    {
        public byte[] GetBytes(string text) => Convert.FromBase64String(text);
    }

    /// <summary>
    /// RFC 4648 Base32 (A-Z, 2-7), padding optional.
    /// </summary>
    public class Base32Converter : IStringBytesConverter
    {
        private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        public byte[] GetBytes(string text)
        {
            var bytes = new List<byte>();
            int buffer = 0, bits = 0;
            // Padding is dropped and letters upper-cased, so lowercase input decodes the same.
            foreach (var c in text.TrimEnd('=').ToUpperInvariant())
            {
                var value = Alphabet.IndexOf(c);
                if (value < 0)
                    throw new FormatException($"'{c}' is no Base32 character.");
                // Five bits go in per character, and a byte comes out whenever eight are waiting.
                // For example, "MY" gives M=12 (5 bits), then Y=24: buffer 408 with 10 bits, so
                // byte 408>>2 = 102 is emitted and 2 bits (value 0) remain. Leftover bits below
                // eight at the end are dropped.
                buffer = (buffer << 5) | value;
                bits += 5;
                if (bits >= 8)
                {
                    bits -= 8;
                    bytes.Add((byte)(buffer >> bits));
                    // Clears the bits already emitted, so the buffer holds only the remainder and
                    // never grows past 12 bits.
                    buffer &= (1 << bits) - 1;
                }
            }
            return bytes.ToArray();
        }
    }
}
