using System;
using System.Text;

namespace Evrilix.Networking
{
    /// <summary>
    /// Encodes one protocol field as Base64 of its UTF-8 bytes, so that it never holds '|' or a
    /// line break.
    /// </summary>
    public static class Encoder
    {
        public static string Encode(string Text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(Text));
        }

        public static string Decode(string Text)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(Text));
        }

        /// <summary>
        /// The MD5 hash of the text's UTF-8 bytes, as lower-case hex.
        /// </summary>
        public static string MD5(string Text)
        {
            using (var Hasher = System.Security.Cryptography.MD5.Create())
            {
                byte[] Hash = Hasher.ComputeHash(Encoding.UTF8.GetBytes(Text));
                return BitConverter.ToString(Hash).Replace("-", "").ToLower();
            }
        }
    }
}
