// Stand-in for the Prime31 Facebook plug-in's FacebookAndroid: off the device a login returns at once and opens no session.

/// <summary>
/// The Android login entry point. No Facebook app answers here, so the login returns without a
/// session unless a test opened one with FacebookManager.OpenSession.
/// </summary>
public static class FacebookAndroid
{
	public static string[] RequestedPermissions;

	public static void loginWithReadPermissions(string[] permissions)
	{
		RequestedPermissions = permissions;
		FacebookManager.LoginReturned();
	}
}
