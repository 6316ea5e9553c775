// Stand-in for Easy Save 3 (ES3, ES3Settings, ES3File): a small working replacement. An ES3File keeps
// keyed values in memory (as JSON through System.Text.Json); LoadRawBytes gives the whole file as
// bytes, AES-encrypted with the settings' password, and new ES3File(bytes, settings) reads them back.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

public static class ES3
{
    public enum EncryptionType { Aes }

    public enum Location { InternalMS }
}

public class ES3Settings
{
    public ES3.Location location;

    internal readonly string m_EncryptionPassword;

    // AES is the only encryption type here, so only the password is kept.
    public ES3Settings(ES3.EncryptionType encryptionType, string encryptionPassword)
    {
        m_EncryptionPassword = encryptionPassword;
    }
}

/// <summary>
/// An in-memory save file. Raw bytes are: a 16-byte random IV, then the AES-CBC encryption of the
/// UTF-8 JSON object of all keys. The AES key is PBKDF2 (SHA-256) of the password with the IV as salt.
/// </summary>
public class ES3File
{
    private const int c_IvSize = 16;
    private const int c_KeySize = 32;
    private const int c_Pbkdf2Iterations = 10000;

    private readonly ES3Settings m_Settings;
    private readonly JsonObject m_Values;

    public ES3File(ES3Settings settings)
    {
        m_Settings = settings;
        m_Values = new JsonObject();
    }

    /// <summary>
    /// Reads a file from bytes made by LoadRawBytes. No bytes give an empty file. A wrong password or
    /// damaged bytes throw.
    /// </summary>
    public ES3File(byte[] bytes, ES3Settings settings)
    {
        m_Settings = settings;
        if (bytes == null || bytes.Length == 0)
        {
            m_Values = new JsonObject();
            return;
        }

        byte[] json = decrypt(bytes, settings.m_EncryptionPassword);
        JsonNode node = JsonNode.Parse(json);
        m_Values = node as JsonObject;
        if (m_Values == null)
        {
            throw new FormatException("The ES3 file bytes do not hold a keyed value table.");
        }
    }

    public void Save<T>(string key, T value)
    {
        m_Values[key] = JsonSerializer.SerializeToNode(value);
    }

    /// <summary>
    /// Throws KeyNotFoundException when the key was never saved.
    /// </summary>
    public T Load<T>(string key)
    {
        JsonNode node;
        if (!m_Values.TryGetPropertyValue(key, out node))
        {
            throw new KeyNotFoundException("Key \"" + key + "\" was not found in this ES3File.");
        }
        return node == null ? default(T) : node.Deserialize<T>();
    }

    public T Load<T>(string key, T defaultValue)
    {
        JsonNode node;
        if (!m_Values.TryGetPropertyValue(key, out node))
        {
            return defaultValue;
        }
        return node == null ? default(T) : node.Deserialize<T>();
    }

    public byte[] LoadRawBytes()
    {
        byte[] json = Encoding.UTF8.GetBytes(m_Values.ToJsonString());
        return encrypt(json, m_Settings.m_EncryptionPassword);
    }

    private static byte[] encrypt(byte[] plain, string password)
    {
        byte[] iv = RandomNumberGenerator.GetBytes(c_IvSize);
        using (Aes aes = Aes.Create())
        {
            aes.Key = deriveKey(password, iv);
            byte[] cipher = aes.EncryptCbc(plain, iv, PaddingMode.PKCS7);

            byte[] result = new byte[c_IvSize + cipher.Length];
            Buffer.BlockCopy(iv, 0, result, 0, c_IvSize);
            Buffer.BlockCopy(cipher, 0, result, c_IvSize, cipher.Length);
            return result;
        }
    }

    private static byte[] decrypt(byte[] bytes, string password)
    {
        if (bytes.Length < c_IvSize)
        {
            throw new CryptographicException("The ES3 file bytes are too short to hold an IV.");
        }

        byte[] iv = new byte[c_IvSize];
        Buffer.BlockCopy(bytes, 0, iv, 0, c_IvSize);
        using (Aes aes = Aes.Create())
        {
            aes.Key = deriveKey(password, iv);
            return aes.DecryptCbc(new ReadOnlySpan<byte>(bytes, c_IvSize, bytes.Length - c_IvSize), iv, PaddingMode.PKCS7);
        }
    }

    private static byte[] deriveKey(string password, byte[] salt)
    {
        return Rfc2898DeriveBytes.Pbkdf2(password ?? string.Empty, salt, c_Pbkdf2Iterations, HashAlgorithmName.SHA256, c_KeySize);
    }
}
