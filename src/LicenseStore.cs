using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The stored licence of this machine, kept apart from PlayerPrefs. Load returns null when no
/// licence is stored or it cannot be read.
/// </summary>
public static class LicenseStore
{
    [Serializable]
    public class LocalLicense
    {
        public string licenseKey;
        public string uniqueIdentifier;
        public string licenseType;
        public string activationDate;
        public string nextValidationDate;
    }

    // The licence is kept as JSON, encrypted with a key derived from this machine's id, so a file
    // copied from another machine (or edited by hand) does not read back.
    private const string FileName = "license.dat";

    private static string FilePath => Path.Combine(Application.persistentDataPath, FileName);

    public static LocalLicense Load()
    {
        try
        {
            if (!File.Exists(FilePath)) return null;

            string cipherText = File.ReadAllText(FilePath);
            string json = LicenseCrypto.Decrypt(cipherText, SystemInfo.deviceUniqueIdentifier);

            LocalLicense license = JsonUtility.FromJson<LocalLicense>(json);
            if (license == null || string.IsNullOrEmpty(license.licenseKey)) return null;

            return license;
        }
        catch (Exception e)
        {
            // Unreadable, tampered with or from another machine: treated as no licence.
            Debug.LogWarning("[LicenseStore] Stored license could not be read: " + e.Message);
            return null;
        }
    }

    public static void Save(LocalLicense license)
    {
        if (license == null)
        {
            Delete();
            return;
        }

        try
        {
            Directory.CreateDirectory(Application.persistentDataPath);

            string json = JsonUtility.ToJson(license);
            string cipherText = LicenseCrypto.Encrypt(json, SystemInfo.deviceUniqueIdentifier);

            // Written beside the old file first, so a failed write never leaves half a licence.
            string tempPath = FilePath + ".tmp";
            File.WriteAllText(tempPath, cipherText);
            File.Move(tempPath, FilePath, true);
        }
        catch (Exception e)
        {
            Debug.LogError("[LicenseStore] Failed to save license: " + e.Message);
        }
    }

    public static void Delete()
    {
        try
        {
            if (File.Exists(FilePath)) File.Delete(FilePath);
        }
        catch (Exception e)
        {
            Debug.LogWarning("[LicenseStore] Failed to delete license: " + e.Message);
        }
    }

    public static bool Exists()
    {
        return File.Exists(FilePath);
    }
}
