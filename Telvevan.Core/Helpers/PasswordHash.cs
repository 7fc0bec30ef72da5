/*
 * Creates and checks password hashes. CreateHash draws a random 16-byte salt, derives 20 bytes
 * with PBKDF2 at 10000 iterations, and joins the iteration count, salt and hash with colons.
 * ValidatePassword splits that text and derives again with the stored count and salt. Because the
 * count is read from the stored text, hashes made with a different count still validate.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

namespace Telvevan.Core.Helpers
{
    /// <summary>
    /// Salted PBKDF2 (HMAC-SHA1) password hashes, stored as "iterations:salt:hash" in Base64.
    /// </summary>
    public static class PasswordHash
    {
        private const int Iterations = 10000;
        private const int SaltSize = 16;
        private const int HashSize = 20;

        public static string CreateHash(string password)
        {
            var salt = new byte[SaltSize];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(salt);
            var hash = Derive(password, salt, Iterations);
            return $"{Iterations}:{Convert.ToBase64String(salt)}:{Convert.ToBase64String(hash)}";
        }

        public static bool ValidatePassword(string password, string correctHash)
        {
            var parts = correctHash?.Split(':');
            // A null password, a text that does not split into three parts, or a non-numeric count
            // gives false. Invalid Base64 in the salt or hash throws FormatException instead.
            if (password == null || parts?.Length != 3 || !int.TryParse(parts[0], out var iterations))
                return false;
            var expected = Convert.FromBase64String(parts[2]);
            var actual = Derive(password, Convert.FromBase64String(parts[1]), iterations);
            // Every byte is compared, so the time taken tells nothing of where they differ.
            return expected.Length == actual.Length && expected.Zip(actual, (a, b) => a ^ b).Aggregate(0, (d, x) => d | x) == 0;
        }

        private static byte[] Derive(string password, byte[] salt, int iterations)
        {
            // This constructor uses HMAC-SHA1; 20 bytes is one SHA-1 output block.
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, iterations))
                return pbkdf2.GetBytes(HashSize);
        }
    }
}
