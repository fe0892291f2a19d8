/*
 * Hashes a string's UTF-16 bytes with MD5 and returns the 32-character uppercase hex digest.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace ZenroDor.Commons;

internal static class EncryptionHelper
{
    public static string CreateMD5Hash(this string input)
    {
        using MD5 md5 = MD5.Create();
        byte[] bytes = Encoding.Unicode.GetBytes(input);
        return Convert.ToHexString(md5.ComputeHash(bytes));
    }
}
