using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the game's sounds (ServiceLocator.SoundManager): one-shot and looping clips, and one
/// background track at a time, from Resources or from a bundle. Clips are the "as_" + name assets.
/// </summary>
public class SoundManager : MonoBehaviour
{
    public string BackgroundMusic = string.Empty;
    public bool BackgroundMusicLoops;
    public float BackgroundMusicFadeTime;
    public string LastClip = string.Empty;
    public List<string> LoopingClips = new List<string>();

    public void PlayClip(string clipName)
    {
        PlayClip(clipName, false);
    }

    public void PlayClip(string clipName, bool loop)
    {
        if (string.IsNullOrEmpty(clipName))
        {
            return;
        }
        ServiceLocator.ResourceCache.GetGameObject("as_" + clipName);
        LastClip = clipName;
        if (loop && !LoopingClips.Contains(clipName))
        {
            LoopingClips.Add(clipName);
        }
    }

    public void StopClip(string clipName)
    {
        LoopingClips.Remove(clipName);
    }

    public void AddBackgroundMusic(string trackName)
    {
        AddBackgroundMusic(trackName, true, 0f);
    }

    public void AddBackgroundMusic(string trackName, bool loop)
    {
        AddBackgroundMusic(trackName, loop, 0f);
    }

    /// <summary>
    /// Replaces the background track, fading over fadeTime seconds.
    /// </summary>
    public void AddBackgroundMusic(string trackName, bool loop, float fadeTime)
    {
        ServiceLocator.ResourceCache.GetGameObject("as_" + trackName);
        BackgroundMusic = trackName;
        BackgroundMusicLoops = loop;
        BackgroundMusicFadeTime = fadeTime;
    }

    public void AddBackgroundMusicFromBundle(CompositeBundle bundle, string trackName)
    {
        if (bundle != null)
        {
            bundle.GetGameObject(trackName);
        }
        BackgroundMusic = trackName;
        BackgroundMusicLoops = true;
        BackgroundMusicFadeTime = 0f;
    }
}
