/*
 * Static front end that sends named events to an analytics service, which is looked up through a
 * registry reference on every access. The launch and ready events are guarded by static flags so
 * each is sent at most once while those fields live. Bootup and flush calls pass straight through.
 */
using OBDALIA.Analytics;
using TC.Analytics;
using OBDALIA.ObjectRegistry;

public static class Analytics
{
	static private RegistryObjectReference<IAnalyticsService> _serviceRef = new RegistryObjectReference<IAnalyticsService>();
	static private bool _appLaunched = false;
	static private bool _appReady = false;

	static public IAnalyticsService Service
	{
		get { return _serviceRef.Get(); }
	}

	static public void TrackBootup()
	{
		Service.Track( "bootup" );
	}

	static public void TrackAppLaunched()
	{
		// only track this once on app launch
		if(!_appLaunched)
		{
			Service.Track( "app_launched" );
			_appLaunched = true;
		}
	}

	static public void TrackAppReady()
	{
		// only track this once on app launch
		if(!_appReady)
		{
			Service.Track("app_ready");
			_appReady = true;
		}
	}

	static public void Flush()
	{
		Service.Flush();
	}

}
