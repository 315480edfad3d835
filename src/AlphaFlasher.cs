/*
 * Start falls back to this object as the target and begins a leg: an iTween value tween from 0 to
 * 1, or 1 to 0 on a return leg. Each update lerps between OriginalColor and TargetColor and sets
 * the colour on every sprite and text mesh under the target, inactive ones included. OnLegComplete
 * counts a flash after the forward leg, or after the return leg with pingPong, and starts another
 * until NumTimes is reached. It then destroys or hides the target and removes itself. FadeIn and
 * FadeOut add a configured flasher; Start runs later, so callers may still change its fields.
 */
using UnityEngine;

/// <summary>
/// Flashes the colour of a target's sprites and text meshes from OriginalColor to TargetColor
/// (and back, with pingPong), NumTimes times (-1 without end), each flash over Duration seconds
/// or a random duration in the range.
/// </summary>
public class AlphaFlasher : MonoBehaviour
{
    public GameObject Target;
    public Color OriginalColor = Color.white;
    public Color TargetColor = new Color(1f, 1f, 1f, 0f);
    public double Duration = 1.0;
    public int NumTimes = 1;
    public bool pingPong = false;
    public iTween.EaseType EaseType = iTween.EaseType.linear;
    public bool IsDurationRandom = false;
    public float DurationRangeMin = 1.0f;
    public float DurationRangeMax = 1.0f;
    public bool DestroyTargetWhenDone = false;
    public bool HideTargetWhenDone = false;

    /// <summary>
    /// Whole flashes finished; a pingPong flash counts once, after its return leg.
    /// </summary>
    private int m_FlashesDone;
    private bool m_Returning;

    void Start()
    {
        if (Target == null)
        {
            Target = gameObject;
        }
        BeginLeg();
    }

    private float LegDuration()
    {
        float duration = IsDurationRandom ? Random.Range(DurationRangeMin, DurationRangeMax) : (float)Duration;
        // pingPong halves each leg so that a full flash takes the duration: Duration 1 gives two
        // 0.5 s legs.
        return pingPong ? duration / 2f : duration;
    }

    private void BeginLeg()
    {
        iTween.ValueTo(gameObject, iTween.Hash(
            "from", m_Returning ? 1f : 0f,
            "to", m_Returning ? 0f : 1f,
            "time", LegDuration(),
            "easetype", EaseType,
            "onupdate", "OnFlashUpdate",
            "oncomplete", "OnLegComplete"));
    }

    void OnFlashUpdate(float value)
    {
        SetColor(Color.Lerp(OriginalColor, TargetColor, value));
    }

    void OnLegComplete()
    {
        if (pingPong && !m_Returning)
        {
            m_Returning = true;
            BeginLeg();
            return;
        }
        m_Returning = false;
        m_FlashesDone++;
        // NumTimes 0 behaves like 1: after the first flash the count is 1, which is not below 0,
        // so flashing stops.
        if (NumTimes < 0 || m_FlashesDone < NumTimes)
        {
            BeginLeg();
            return;
        }
        if (DestroyTargetWhenDone)
        {
            Destroy(Target);
        }
        else if (HideTargetWhenDone)
        {
            Target.SetActive(false);
        }
        // Removing only this component leaves the target in the final colour.
        Destroy(this);
    }

    private void SetColor(Color color)
    {
        if (Target == null)
        {
            return;
        }
        foreach (tk2dBaseSprite sprite in Target.GetComponentsInChildren<tk2dBaseSprite>(true))
        {
            sprite.color = color;
        }
        foreach (tk2dTextMesh textMesh in Target.GetComponentsInChildren<tk2dTextMesh>(true))
        {
            textMesh.color = color;
            textMesh.Commit();
        }
    }

    /// <summary>
    /// Stops flashing and puts the original colour back.
    /// </summary>
    public void Clear()
    {
        // Stops every iTween on this GameObject, not only this flasher's tween.
        iTween.Stop(gameObject);
        SetColor(OriginalColor);
        Destroy(this);
    }

    public static AlphaFlasher FadeIn(GameObject target, float duration)
    {
        AlphaFlasher flasher = target.AddComponent<AlphaFlasher>();
        flasher.Target = target;
        flasher.OriginalColor = new Color(1f, 1f, 1f, 0f);
        flasher.TargetColor = Color.white;
        flasher.Duration = duration;
        return flasher;
    }

    public static AlphaFlasher FadeOut(GameObject target, float duration)
    {
        return FadeOut(target, duration, false, false);
    }

    public static AlphaFlasher FadeOut(GameObject target, float duration, bool destroyWhenDone, bool hideWhenDone)
    {
        AlphaFlasher flasher = target.AddComponent<AlphaFlasher>();
        flasher.Target = target;
        flasher.OriginalColor = Color.white;
        flasher.TargetColor = new Color(1f, 1f, 1f, 0f);
        flasher.Duration = duration;
        flasher.DestroyTargetWhenDone = destroyWhenDone;
        flasher.HideTargetWhenDone = hideWhenDone;
        return flasher;
    }
}
