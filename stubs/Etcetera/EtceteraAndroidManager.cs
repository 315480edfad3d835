// Stand-in for Prime31 Etcetera's Android manager: the native alert's events, which never fire off-device.
using System;

public class EtceteraAndroidManager
{
	public static event Action<string> alertButtonClickedEvent;
	public static event Action alertCancelledEvent;
}
