/*
 * Portrait launcher activity with the splash theme that hands off at once to Activity1.
 */
using Android.App;
using Android.OS;
using Android.Content;
using Android.Content.PM;

namespace MatchRemoveGame2_Android
{
	[Activity (
		Theme="@style/Theme.Splash",
		MainLauncher = true,
		NoHistory = true,
		ScreenOrientation=ScreenOrientation.Portrait
	)]
	public class SplashActivity : Activity
	{
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			
			// NoHistory drops this activity once left, so Back skips it.
			StartActivity (typeof(Activity1));
		}
	}
}
