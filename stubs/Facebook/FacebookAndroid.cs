// Stand-in for the Prime31 Facebook plug-in's FacebookAndroid: off the device a login asks for its permissions and opens no session.

/// <summary>
/// The Android login entry point. No Facebook app answers here, so no session opens; a test may
/// open one with FacebookManager.OpenSession.
/// </summary>
public static class FacebookAndroid
{
	public static string[] RequestedPermissions;

	public static void loginWithReadPermissions(string[] permissions)
	{
		RequestedPermissions = permissions;
	}
}
