/// <summary>
/// Persistence manager with no backing store: Init runs its callback at once, reads return null and
/// writes are ignored.
/// </summary>
public class DefaultExtPersistManager : IExtPersistManager
{

	public DefaultExtPersistManager ()
	{
	}

	public void Init(Callback call){

		call();
	}

	public bool IsEnabled() {

		return false;
	}

	public string getProperty(string key){


		return null;
	}

	public void setProperty(string key, string val){

	}

}
