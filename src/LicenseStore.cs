using System;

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

    public static LocalLicense Load()
    {
        throw new System.NotImplementedException("#10");
    }

    public static void Save(LocalLicense license)
    {
        throw new System.NotImplementedException("#10");
    }

    public static void Delete()
    {
        throw new System.NotImplementedException("#10");
    }

    public static bool Exists()
    {
        throw new System.NotImplementedException("#10");
    }
}
