using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using AirExplorer;
using AppConfiguration;

/// <summary>
/// The program's name, version and folders, for the settings store, the language files, the
/// main window and the context; the other files reach it as FileHelper, ComboItemConverter
/// and Utils.
/// </summary>
internal static class AppInfo
{
    public static string GetProductName()
    {
        return StringUtils.SizeFormatter.ProgramNameShort;
    }

    public static string GetAppFolderName()
    {
        return GetProductName();
    }

    public static string GetProgramId()
    {
        return GetProductName();
    }

    public static string GetVersion()
    {
        return StringUtils.SizeFormatter.ProgramVersion;
    }

    public static string GetPricingUrl()
    {
        return "http://www.product.example/proversion.php";
    }

    /// <summary>
    /// Nothing to prepare before the window: the settings load with the context.
    /// </summary>
    public static void Initialize()
    {
    }

/// <summary>
/// Creates the per-user data folder (settings, accounts, tasks) if it is missing.
    /// </summary>
    public static void InitializeFolders()
    {
        Directory.CreateDirectory(AppSettings.GetInstance().configStore.GetDataFolder());
    }

    /// <summary>
    /// Splits the text another launch sent (each argument in quotes) back into arguments.
    /// </summary>
    public static string[] SplitArguments(string text)
    {
        List<string> arguments = new List<string>();
        foreach (Match match in Regex.Matches(text, "\"([^\"]*)\"|(\\S+)"))
        {
            arguments.Add(match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value);
        }
        return arguments.ToArray();
    }

    public static string FormatSize(long bytes)
    {
        if (bytes < 1024)
        {
            return bytes + " B";
        }
        if (bytes < 1024 * 1024)
        {
            return (bytes / 1024d).ToString("0.0") + " KB";
        }
        if (bytes < 1024L * 1024 * 1024)
        {
            return (bytes / (1024d * 1024)).ToString("0.0") + " MB";
        }
        return (bytes / (1024d * 1024 * 1024)).ToString("0.00") + " GB";
    }

    public static string FormatSpeed(long bytesPerSecond)
    {
        return FormatSize(bytesPerSecond) + "/s";
    }

    public static string FormatProgress(long transferred, long total)
    {
        return FormatSize(transferred) + " / " + FormatSize(total);
    }

    /// <summary>
    /// Applies the proxy credentials from the settings: the system's own when DefailtProxyAuth
    /// is set, otherwise ProxyUser and ProxyPass.
    /// </summary>
    public static string ComputeMd5Hash(string text)
    {
        // The text is hashed as UTF-8 and returned as 32 lowercase hex characters.
        byte[] value = MD5.Create().ComputeHash(new UTF8Encoding().GetBytes(text));
        return BitConverter.ToString(value).Replace("-", string.Empty).ToLower();
    }

    public static void UpdateProxy()
    {
        XmlSettings settings = AppSettings.GetInstance().configStore;
        if (settings.GetBool("DefailtProxyAuth"))
        {
            WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultCredentials;
        }
        else
        {
            WebRequest.DefaultWebProxy.Credentials = new NetworkCredential(settings.GetString("ProxyUser"), settings.GetString("ProxyPass"));
        }
    }
}
