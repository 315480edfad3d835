using UnityEngine;

/// <summary>
/// The player's device settings, kept in PlayerPrefs.
/// </summary>
public static class PlayerPreferences
{
    public static float MusicLevel
    {
        get { return PlayerPrefs.GetFloat("MusicLevel", 1f); }
        set { PlayerPrefs.SetFloat("MusicLevel", value); }
    }

    public static float SoundLevel
    {
        get { return PlayerPrefs.GetFloat("SoundLevel", 1f); }
        set { PlayerPrefs.SetFloat("SoundLevel", value); }
    }
}
