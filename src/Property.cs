/*
 * Holds app-wide settings as static fields. The static constructor calls init, and when release is
 * true init replaces the debug defaults with release values.
 */
using UnityEngine;
public static class Property
{
    public static string BundleIdentifier    = "jp.brarovik.webbaseapp";
    public static bool enBinary               = true;
    public static string enIdentifier         = "jp.brarovik.webbaseapp";

    public static string DEVELOPMENT_API_URL  = "https://stg.game-api.example/";
    public static string PRODUCTION_API_URL   = "https://stg.game-api.example/";
    public static string SAVE_VERSION         = "10011";
    
    public static bool release                = true;

    public static SystemLanguage language     = SystemLanguage.Japanese;
    public static SystemLanguage targetLanguage = SystemLanguage.Japanese;
    public static int LanguageIndex           = 0;
    
    public static bool analytics              = false;
    public static bool debugMax               = false;
    public static bool debugLog               = true;
    public static Vector3 screen              = new Vector3(480, 800, 0);

    /// <summary>
    /// Field initializers run in textual order, so DEVELOPMENT_API_URL is already set when this
    /// runs, before the static constructor.
    /// </summary>
    public static string ApiUrl = DEVELOPMENT_API_URL;

    public static bool isWebPlayer = false;
    
    /// <summary>
    /// Runs once before first use of Property, so release settings apply before any field is read.
    /// </summary>
    static Property()
    {
        init();
    }

    public static string SaveVersion()
    {
        // With release true, SAVE_VERSION is "9999", so this returns "9999_".
        return SAVE_VERSION + "_";
    }

    public static void init()
    {
        // Only sets values; if release is false, nothing changes and calling init again restores
        // nothing.
        if (release)
        {
            SAVE_VERSION  = "9999";
            language      = Application.systemLanguage;
            LanguageIndex = 0;
            analytics     = true;
            debugMax      = false;
            debugLog      = false;
            ApiUrl        = PRODUCTION_API_URL;
            if (enBinary)
            {
                BundleIdentifier = enIdentifier;
            }
        }
    }
}
