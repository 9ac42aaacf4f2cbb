using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace ElveNo
{
    public class mValidator
    {
        /// <summary>
        /// Every issued code depends on this salt, so changing it invalidates all of them.
        /// </summary>
        private static string Secret = "SECRET_PLACEHOLDER";

        /// <summary>
        /// A SHA-256 digest is 32 bytes, so the Base64 result is always 44 characters.
        /// </summary>
        public static string Encode(string input)
        {
            byte[] bytes;
            using (var hash = SHA256.Create())
            {
                // Apply initial SHA-256 hash
                bytes = hash.ComputeHash(Encoding.Unicode.GetBytes(input + Secret));

                // Prepend and append secret and apply SHA-256 hash
                bytes = hash.ComputeHash(Encoding.Unicode.GetBytes(Secret + Encoding.Unicode.GetString(bytes) + Secret));
            }

            // Convert to Base64
            string result = Convert.ToBase64String(bytes);

            return result;
        }

        /// <summary>
        /// Only the first 15 of the 44 characters are kept, shown as "ABCDE - FGHIJ - KLMNO".
        /// </summary>
        public static string GetShortCode(string input)
        {
            // Get encoded string, capitalize, and swap '+' and '/' with '0' and 'P'
            string encoded = Encode(input).ToUpper().Replace("+", "0").Replace("/", "P");

            // Split into three chunks, separated by dashes
            string result = string.Format("{0} - {1} - {2}", encoded.Substring(0, 5), encoded.Substring(5, 5), encoded.Substring(10, 5));

            return result;
        }

        /// <summary>
        /// Both sides are cleaned, so "abcde fghij klmno" matches the displayed form.
        /// </summary>
        public static bool Validate(string UserName, string UserCode)
        {
            // If no user-entered text, return false
            if (string.IsNullOrWhiteSpace(UserCode))
                return false;

            // Compute code
            string Code = GetShortCode(UserName);

            // Strip user code down to alphanumeric characters, lowercase, and trim codes
            return CleanInput(Code) == CleanInput(UserCode);
        }

        /// <summary>
        /// A null input throws, so Validate screens the user's entry first.
        /// </summary>
        public static string CleanInput(string input)
        {
            // Convert string to char array
            char[] chars = input.ToArray();

            // Clean string by: keeping alphanumeric chars, making characters lowercase, and converting back to a string
            chars = chars.Where(c => char.IsLetterOrDigit(c)).Select(c => char.ToLowerInvariant(c)).ToArray();

            return new string(chars);
        }
    }
}
