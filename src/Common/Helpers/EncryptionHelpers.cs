using System;
using System.Security.Cryptography;
using System.Text;

namespace Insight.ArcReachHeaterData.UI.Common.Helpers
{
    public static class EncryptionHelpers
    {
        /// <summary>
        /// The Base64 of the SHA-256 of the text's UTF-8 bytes, as stored in a data file's Hash.
        /// </summary>
        public static string GetSha256HashAsBase64(string text)
        {
            using (var sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }
    }
}
