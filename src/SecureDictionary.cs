using System.Collections.Generic;

/// <summary>
/// Named integer values that game logic reads and writes by key.
/// </summary>
public class SecureDictionary
{
    public string Name;
    private Dictionary<string, int> m_Values = new Dictionary<string, int>();

    public SecureDictionary(string name)
    {
        Name = name;
    }

    public void setIntVal(string key, int value)
    {
        m_Values[key] = value;
    }

    public int getIntVal(string key)
    {
        return m_Values.GetOrDefault(key);
    }
}
