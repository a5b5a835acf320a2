namespace Quavivel.PasswordGenerator.Model;

/// <summary>
/// The generator settings and the password stats. A new instance holds the defaults.
/// </summary>
public class Settings
{
    public static Settings Instance { get; } = new();

    public int NumberOfChars { get; set; } = 16;
    public bool IncludeNumbers { get; set; } = true;
    public bool IncludeSpecialChars { get; set; } = true;
    public bool ExcludeAmbiguousChars { get; set; }
    public string SpecialChars { get; set; } = "!@#$%&*?-_+=";

    public int PasswordsGenerated { get; set; }
    public bool Reviewed { get; set; }

    internal Settings()
    {
    }
}
