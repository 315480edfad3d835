/*
 * Holds localization keys and values as two serialized string arrays, with no logic of its own.
 */
using System;

[Serializable]
public class LocalizationComponent : BaseComponent
{   
    public string[] Keys;
    public string[] Values;

    public LocalizationComponent()
    {       
    }
}
