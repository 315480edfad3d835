using System.Collections;
using UnityEngine;

public static class MonoBehaviourExtensions
{
    /// <summary>
    /// Calls the handler once the given seconds of game time have passed, unless the behaviour is
    /// gone by then.
    /// </summary>
    public static Coroutine SetTimeout(this MonoBehaviour behaviour, float seconds, TimeoutHandler handler)
    {
        return behaviour.StartCoroutine(RunTimeout(seconds, handler));
    }

    private static IEnumerator RunTimeout(float seconds, TimeoutHandler handler)
    {
        yield return new WaitForSeconds(seconds);
        handler();
    }
}
