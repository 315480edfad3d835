/// <summary>
/// Starts the Chartboost Android plugin with an app identifier and signature when Init is called.
/// </summary>
public class AndroidChartBoostManager : IChartBoostManager
{
	public AndroidChartBoostManager ()
	{
	}

	public void Init(){
		ChartboostAndroid.init("YOUR_CHARTBOOST_APP_ID", "YOUR_CHARTBOOST_APP_SIGNATURE", false);
	}

	public void LogEvent(string eventName){
    }

}
