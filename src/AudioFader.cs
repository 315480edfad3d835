/*
 * Each fader is a component added to the source's own object; every frame it adds the frame time,
 * sets the volume by interpolating from the volume captured at creation toward the target, and
 * removes itself once the fade ends.
 */
using UnityEngine;

/// <summary>
/// Fades an audio source's volume to a target over a duration, then optionally stops it.
/// </summary>
public class AudioFader : MonoBehaviour
{
    public AudioSource Source;
    public float StartVolume;
    public float TargetVolume;
    public float Duration;
    public bool StopWhenDone;

    private float m_Elapsed;

    public static AudioFader FadeAudio(AudioSource source, float targetVolume, float duration, bool stopWhenDone)
    {
        AudioFader fader = source.gameObject.AddComponent<AudioFader>();
        fader.Source = source;
        fader.StartVolume = source.volume;
        fader.TargetVolume = targetVolume;
        fader.Duration = duration;
        fader.StopWhenDone = stopWhenDone;
        return fader;
    }

    void Update()
    {
        m_Elapsed += Time.deltaTime;
        // A zero or negative duration jumps straight to the target. Example: Duration 2 and
        // elapsed 0.5 give t = 0.25.
        float t = Duration > 0 ? Mathf.Clamp01(m_Elapsed / Duration) : 1f;
        Source.volume = Mathf.Lerp(StartVolume, TargetVolume, t);
        if (t >= 1f)
        {
            if (StopWhenDone)
            {
                Source.Stop();
            }
            Destroy(this);
        }
    }
}
