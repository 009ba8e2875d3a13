using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Output is Base64 of the salt length, salt, IV length, IV, ciphertext length and ciphertext. Each
/// length is a 4-byte little-endian int.
/// </summary>
public static class LicenseCrypto
{
    // A secret salt combined with the userUID to create a unique key for each user.
    private const string AppSecret = "<APP_SECRET>";

    // Helper method to derive the exact same key every time using the UID and Salt
    private static byte[] DeriveKey(string uid, byte[] salt)
    {
        // The key depends on the secret, the uid and the salt, using 100000 PBKDF2-SHA256
        // iterations. A different uid yields a different key.
        using (var pbkdf2 = new Rfc2898DeriveBytes(AppSecret + uid, salt, 100000, HashAlgorithmName.SHA256))
        {
            return pbkdf2.GetBytes(32); // 256-bit key for AES-256
        }
    }

    public static string Encrypt(string plainText, string uid)
    {
        using (Aes aes = Aes.Create())
        {
            aes.KeySize = 256;
            // The IV and salt are new on every call, so the same text encrypts differently each
            // time.
            aes.GenerateIV(); // Randomly generate an IV for each encryption

            // Generate a random 16-byte salt for key derivation (PBKDF2)
            byte[] salt = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }

            aes.Key = DeriveKey(uid, salt);

            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
                byte[] encryptedBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);

                using (MemoryStream ms = new MemoryStream())
                using (BinaryWriter writer = new BinaryWriter(ms))
                {
                    // Write Salt Length, Salt, IV Length, IV, Encrypted Data Length, and Data
                    writer.Write(salt.Length);
                    writer.Write(salt);

                    writer.Write(aes.IV.Length);
                    writer.Write(aes.IV);

                    writer.Write(encryptedBytes.Length);
                    writer.Write(encryptedBytes);

                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }
    }

    public static string Decrypt(string cipherText, string uid)
    {
        // This throws FormatException on text that is not valid Base64.
        byte[] fullCipher = Convert.FromBase64String(cipherText);

        using (MemoryStream ms = new MemoryStream(fullCipher))
        using (BinaryReader reader = new BinaryReader(ms))
        {
            // Read the salt first, then the IV, then the encrypted data
            int saltLength = reader.ReadInt32();
            byte[] salt = reader.ReadBytes(saltLength);

            int ivLength = reader.ReadInt32();
            byte[] iv = reader.ReadBytes(ivLength);

            int encryptedDataLength = reader.ReadInt32();
            byte[] encryptedBytes = reader.ReadBytes(encryptedDataLength);

            using (Aes aes = Aes.Create())
            {
                aes.KeySize = 256;

                // Use the salt read from the data to recreate the key
                aes.Key = DeriveKey(uid, salt);

                aes.IV = iv;

                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    // A wrong uid gives a wrong key, and padding removal then usually throws a
                    // CryptographicException.
                    byte[] decryptedBytes = decryptor.TransformFinalBlock(encryptedBytes, 0, encryptedBytes.Length);
                    return Encoding.UTF8.GetString(decryptedBytes);
                }
            }
        }
    }
}
