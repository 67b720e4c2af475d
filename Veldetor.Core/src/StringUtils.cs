using System;
using System.Security.Cryptography;
using System.Text;

namespace Veldetor.Core
{
    /// <summary>
    /// Helpers for strings
    /// </summary>
    public static class StringUtils
    {
        private const string RANDOM_CHARS = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        /// <summary>
        /// A string of letters and digits whose length lies between minLength and maxLength, both
        /// included. It comes from the cryptographic random generator, so it can serve as a
        /// password.
        /// </summary>
        public static string GetRandomString(int minLength, int maxLength)
        {
            byte[] random = new byte[maxLength + 1];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(random);
            }

            int length = minLength + random[0] % (maxLength - minLength + 1);
            StringBuilder sb = new StringBuilder(length);
            for (int i = 1; i <= length; i++)
            {
                sb.Append(RANDOM_CHARS[random[i] % RANDOM_CHARS.Length]);
            }
            return sb.ToString();
        }
    }
}
