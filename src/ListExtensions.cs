using System.Collections.Generic;

/// <summary>
/// list.RandomElement(): one element of a list, picked at random.
/// </summary>
public static class ListExtensions
{
    public static T RandomElement<T>(this List<T> list)
    {
        return list[UnityEngine.Random.Range(0, list.Count)];
    }
}
