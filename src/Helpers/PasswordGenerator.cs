using System;
using System.Linq;
using System.Security.Cryptography;
using Quavivel.PasswordGenerator.Model;

namespace Quavivel.PasswordGenerator.Helpers;

/// <summary>
/// Generates passwords from Settings.Instance with a cryptographic random source, and rates them.
/// </summary>
public static class PasswordGenerator
{
    private const string LowerCaseChars = "abcdefghijklmnopqrstuvwxyz";
    private const string UpperCaseChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
    private const string NumberChars = "0123456789";
    private const string AmbiguousChars = "Il1O0o";

    /// <summary>
    /// Holds at least one character of each chosen kind: letters always, digits and the special
    /// characters when they are on.
    /// </summary>
    public static string GeneratePassword()
    {
        var settings = Settings.Instance;
        var kinds = new[]
            {
                LowerCaseChars,
                UpperCaseChars,
                settings.IncludeNumbers ? NumberChars : "",
                settings.IncludeSpecialChars ? settings.SpecialChars ?? "" : ""
            }
            .Select(kind => settings.ExcludeAmbiguousChars ? string.Concat(kind.Where(c => !AmbiguousChars.Contains(c))) : kind)
            .Where(kind => kind.Length > 0)
            .ToArray();
        var allChars = string.Concat(kinds);

        var password = new char[settings.NumberOfChars];
        for (var i = 0; i < password.Length; i++)
        {
            var chars = i < kinds.Length ? kinds[i] : allChars;
            password[i] = chars[RandomNumberGenerator.GetInt32(chars.Length)];
        }
        RandomNumberGenerator.Shuffle(password.AsSpan());

        return new string(password);
    }

    /// <summary>
    /// Under 8 characters or one kind is Weak; else two kinds or under 12 characters is Medium; else
    /// all four kinds (lower, upper, digit, other) and 16 or more characters is Best; else Strong.
    /// </summary>
    public static PasswordStrength CheckComplexity(string password)
    {
        var kinds = new[]
            {
                password.Any(char.IsLower),
                password.Any(char.IsUpper),
                password.Any(char.IsDigit),
                password.Any(c => !char.IsLetterOrDigit(c))
            }
            .Count(hasKind => hasKind);

        if (password.Length < 8 || kinds <= 1)
        {
            return PasswordStrength.Weak;
        }
        if (kinds == 2 || password.Length < 12)
        {
            return PasswordStrength.Medium;
        }
        return kinds == 4 && password.Length >= 16 ? PasswordStrength.Best : PasswordStrength.Strong;
    }
}
