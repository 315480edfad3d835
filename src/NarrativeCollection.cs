/*
 * Serializable holder for a list of narrative items, starting empty.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class NarrativeCollection {
    public List<NarrativeItem> NarrativeItems = new List<NarrativeItem>();
}
