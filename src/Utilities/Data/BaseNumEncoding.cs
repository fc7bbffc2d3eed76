using System;
using System.Text;

namespace Assets.Utilities.Data
{
    public static class BaseNumEncoding
    {
        private const string Digits = "0123456789abcdefghijklmnopqrstuvwxyz";

        /// <summary>
        /// Bytes as URL-safe base 64 text without padding: safe in files and form fields.
        /// </summary>
        public static string FastEncoding(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// The bytes of a <see cref="FastEncoding"/> text; throws a FormatException on other text.
        /// </summary>
        public static byte[] FastDecoding(string text)
        {
            string base64 = text.Trim().Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
        }

        /// <summary>
        /// The number in base 36 (lower-case letters and digits, a leading '_' when negative): safe in file names.
        /// </summary>
        public static string Encode(long value)
        {
            ulong rest = value < 0 ? (ulong)-(value + 1) + 1 : (ulong)value;
            var result = new StringBuilder();
            do
            {
                result.Insert(0, Digits[(int)(rest % 36)]);
                rest /= 36;
            }
            while (rest > 0);

            return value < 0 ? "_" + result : result.ToString();
        }

        /// <summary>
        /// The text's UTF-8 bytes, two base 36 digits each: safe in file names, also where case does not matter.
        /// </summary>
        public static string Encode(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            var result = new StringBuilder(bytes.Length * 2);
            for (int i = 0; i < bytes.Length; i++)
            {
                result.Append(Digits[bytes[i] / 36]).Append(Digits[bytes[i] % 36]);
            }

            return result.ToString();
        }
    }
}
