/*
 * Thin wrappers over Unity's Debug log calls that tag each line with its level. error, fatal,
 * assert and exception all end in Debug.LogError.
 */
using System;
using UnityEngine;

/// <summary>
/// The game's log. Everything goes to Unity's console; debug lines only in a dev environment.
/// </summary>
public static class GameLog
{
    public static void debug(string message)
    {
        // ENVIRONMENT defaults to "prod", so debug lines are dropped until GameEnvironment.Load
        // sets "dev".
        if (GameEnvironment.ENVIRONMENT == "dev")
        {
            Debug.Log("[debug] " + message);
        }
    }

    public static void info(string message)
    {
        Debug.Log("[info] " + message);
    }

    public static void warn(string message)
    {
        Debug.LogWarning("[warn] " + message);
    }

    public static void warnSample(string message)
    {
        warn(message);
    }

    public static void error(string message)
    {
        Debug.LogError("[error] " + message);
    }

    public static void fatal(string message)
    {
        Debug.LogError("[fatal] " + message);
    }

    public static void assert(bool condition, string message)
    {
        // A failed assert only logs; execution carries on.
        if (!condition)
        {
            error("Assert failed: " + message);
        }
    }

    public static void exception(Exception ex, string context)
    {
        // Writes one entry holding the context, exception type, message and stack trace.
        error(context + ": " + ex.GetType().Name + ": " + ex.Message + "\n" + ex.StackTrace);
    }
}
