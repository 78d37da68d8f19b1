/*
 * Converts between bytes and the 32-character A–Z, 2–7 alphabet, at 5 bits per character. The
 * static constructor builds the alphabet, the reverse character map and the shift and mask that
 * Encode and Decode share, and it runs before either is used. Decode tolerates dashes, trailing
 * '=' and lowercase input. Encode can optionally pad its output to a multiple of 8 characters.
 */
using System;

namespace Ralmefen.SafeId.Base.Helpers
{
    public static class Base32
    {
        private const string SEPARATOR = "-";

        private static readonly char[] DIGITS;
        private static readonly int MASK;
        private static readonly int SHIFT;
        private static System.Collections.Generic.Dictionary<char, int> CHAR_MAP;

        static Base32()
        {
            CHAR_MAP = new System.Collections.Generic.Dictionary<char, int>();
            DIGITS = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567".ToCharArray();
            MASK = DIGITS.Length - 1;
            // The alphabet has 32 entries, so SHIFT becomes 5 and MASK 31 (binary 11111).
            SHIFT = numberOfTrailingZeros(DIGITS.Length);
            for (int i = 0; i < DIGITS.Length; i++)
            {
                CHAR_MAP[DIGITS[i]] = i;
            }
        }

        /// <summary>
        /// Counts trailing zero bits by testing shifts of 16, 8, 4 and 2 in turn. For 32 those
        /// steps leave y at 5, and the final subtraction removes 0. Zero returns 32.
        /// </summary>
        private static int numberOfTrailingZeros(int i)
        {
            if (i == 0)
            {
                return 32;
            }

            int x;
            int y = 31;
            x = i << 16;
            if (x != 0)
            {
                y -= 16;
                i = x;
            }
            x = i << 8;
            if (x != 0)
            {
                y -= 8;
                i = x;
            }
            x = i << 4;
            if (x != 0)
            {
                y -= 4;
                i = x;
            }
            x = i << 2;
            if (x != 0)
            {
                y -= 2;
                i = x;
            }
            return y - (int)(((uint)(i << 1)) >> 31);
        }

        private class DecodingException : Exception
        {
            public DecodingException(string message) : base(message)
            {
            }
        }

        public static byte[] Decode(string encoded)
        {
            encoded = encoded.Trim().Replace(SEPARATOR, "");
            encoded = System.Text.RegularExpressions.Regex.Replace(encoded, "[=]*$", "");
            encoded = encoded.ToUpper();

            if (encoded.Length == 0)
            {
                return new byte[0];
            }

            // Leftover bits that cannot fill a byte are dropped. For example, 16 characters give
            // 16 * 5 / 8 = 10 bytes, and 7 characters give 4.
            var result = new byte[encoded.Length * SHIFT / 8];

            long buffer = 0;
            int next = 0;
            int bitsLeft = 0;

            foreach (var c in encoded.ToCharArray())
            {
                if (!CHAR_MAP.ContainsKey(c))
                {
                    throw new DecodingException("Illegal character: " + c);
                }

                // Each character appends 5 bits. As soon as 8 or more are pending, the top 8
                // become the next byte and bitsLeft drops back below 8.
                buffer <<= SHIFT;
                buffer |= CHAR_MAP[c] & MASK;
                bitsLeft += SHIFT;

                if (bitsLeft >= 8)
                {
                    result[next++] = (byte)(buffer >> (bitsLeft - 8));
                    bitsLeft -= 8;
                }
            }

            return result;
        }

        public static string Encode(byte[] data, bool padOutput = false)
        {
            if (data.Length == 0)
            {
                return "";
            }

            if (data.Length >= (1 << 28))
            {
                // The computation below will fail, so don't do it.
                throw new ArgumentOutOfRangeException("data");
            }

            // The capacity is the bit count divided by 5 and rounded up, so 10 bytes need 16
            // characters.
            var result = new System.Text.StringBuilder((data.Length * 8 + SHIFT - 1) / SHIFT);

            int buffer = data[0];
            int next = 1;
            int bitsLeft = 8;

            while (bitsLeft > 0 || next < data.Length)
            {

                // When fewer than 5 bits remain, the next byte is shifted in, and after the last
                // byte the tail is zero-filled up to 5 bits. Example: the single byte 0xFF gives
                // '7' from its top 5 bits. Its last 3 bits, padded with two zeros, give index 28
                // ('4'), so the result is "74".
                if (bitsLeft < SHIFT)
                {
                    if (next < data.Length)
                    {
                        buffer <<= 8;
                        buffer |= (data[next++] & 0xff);
                        bitsLeft += 8;
                    }
                    else
                    {
                        int pad = SHIFT - bitsLeft;
                        buffer <<= pad;
                        bitsLeft += pad;
                    }
                }

                int index = MASK & (buffer >> (bitsLeft - SHIFT));
                bitsLeft -= SHIFT;
                result.Append(DIGITS[index]);
            }

            if (padOutput)
            {
                // With padding, "74" gets six '=' to reach 8 characters. A length already
                // divisible by 8 yields 8 here, and that case adds nothing.
                int padding = 8 - result.Length % 8;
                if (padding > 0)
                {
                    result.Append(new string('=', (padding == 8) ? 0 : padding));
                }
            }

            return result.ToString();
        }

    }
}
