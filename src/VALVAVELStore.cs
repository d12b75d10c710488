/*
 * Each accessor goes straight to PlayerPrefs under the same key, so a key written through one type
 * must be read back with the matching getter. Save flushes pending values through
 * PlayerPrefs.Save.
 */
using UnityEngine;

/// <summary>
/// The game's persistent key/value store, kept through PlayerPrefs; bools are stored as ints and
/// longs as strings.
/// </summary>
public static class VALVAVELStore
{
    public static int GetInt(string key, int def) { return PlayerPrefs.GetInt(key, def); }
    public static void SetInt(string key, int value) { PlayerPrefs.SetInt(key, value); }

    public static float GetFloat(string key, float def) { return PlayerPrefs.GetFloat(key, def); }
    public static void SetFloat(string key, float value) { PlayerPrefs.SetFloat(key, value); }

    /// <summary>
    /// Any stored nonzero int reads as true; a missing key stores nothing and gives def.
    /// </summary>
    public static bool GetBool(string key, bool def) { return PlayerPrefs.GetInt(key, def ? 1 : 0) != 0; }
    public static void SetBool(string key, bool value) { PlayerPrefs.SetInt(key, value ? 1 : 0); }

    public static string GetString(string key, string def) { return PlayerPrefs.GetString(key, def); }
    public static void SetString(string key, string value) { PlayerPrefs.SetString(key, value); }

    public static long GetLong(string key, long def)
    {
        long value;
        // A missing key reads as "" and fails to parse, as does any non-numeric text, and both
        // give def; a stored "42" gives 42.
        return long.TryParse(PlayerPrefs.GetString(key, ""), out value) ? value : def;
    }
    /// <summary>
    /// Kept as text because PlayerPrefs stores only 32-bit ints.
    /// </summary>
    public static void SetLong(string key, long value) { PlayerPrefs.SetString(key, value.ToString()); }

    public static void Save() { PlayerPrefs.Save(); }
}
