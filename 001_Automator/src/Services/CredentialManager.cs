using System.IO;

namespace Automator.Services;

/// <summary>
/// Keeps the API token in a file of its own beside settings.json, so the token never goes into
/// the settings file.
/// </summary>
public static class CredentialManager
{
    private static readonly string TokenPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "GalraLin", "Automator", "token");

    public static bool HasToken() => LoadToken() is not null;

    /// <summary>The stored token, or null when none is stored.</summary>
    public static string? LoadToken()
    {
        if (!File.Exists(TokenPath)) return null;
        var token = File.ReadAllText(TokenPath).Trim();
        return token.Length == 0 ? null : token;
    }

    public static void SaveToken(string token)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(TokenPath)!);
        File.WriteAllText(TokenPath, token);
    }

    public static void DeleteToken() => File.Delete(TokenPath);
}
