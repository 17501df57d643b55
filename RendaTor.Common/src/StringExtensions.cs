using System;
using System.Security.Cryptography;
using System.Text;

namespace RendaTor.Common
{
    public static class StringExtensions
    {
        /// <summary>
        /// Encrypts the text for the current user (DPAPI) and returns it in base64.
        /// </summary>
        public static string Protect(this string text) =>
            Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser));
    }
}
