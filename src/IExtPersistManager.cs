/// <summary>
/// A platform's cloud key/value store.
/// </summary>
public interface IExtPersistManager
{
    void Init(Callback cb);
    bool IsEnabled();
    string getProperty(string key);
    void setProperty(string key, string val);
}
