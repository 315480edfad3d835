// Stand-in for the Prime31 Facebook plug-in's FacebookMeResult: the graph's "me" profile.
public class FacebookMeResult
{
	public string id;
}
