using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// The cross-promotion protocol's cipher: AES with the project's own key, as base64 text. Each
/// message carries its random IV in front of the cipher text.
/// </summary>
public static class Security
{
    private static readonly byte[] key = SHA256.HashData(Encoding.UTF8.GetBytes("arena-cross-promotion-key"));

    public static string EncryptStringAES(string plainText)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = key;
            aes.GenerateIV();
            byte[] plain = Encoding.UTF8.GetBytes(plainText);
            byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
            byte[] message = new byte[aes.IV.Length + cipher.Length];
            aes.IV.CopyTo(message, 0);
            cipher.CopyTo(message, aes.IV.Length);
            return Convert.ToBase64String(message);
        }
    }

    public static string DecryptStringAES(string cipherText)
    {
        byte[] message = Convert.FromBase64String(cipherText);
        using (Aes aes = Aes.Create())
        {
            aes.Key = key;
            aes.IV = message.AsSpan(0, 16).ToArray();
            byte[] plain = aes.CreateDecryptor().TransformFinalBlock(message, 16, message.Length - 16);
            return Encoding.UTF8.GetString(plain);
        }
    }
}
