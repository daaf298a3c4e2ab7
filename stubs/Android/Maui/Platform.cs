// Stand-in for the Android-only members of MAUI's Microsoft.Maui.ApplicationModel.Platform (absent from MAUI's
// plain net10.0 assembly): the current activity, the application context, waiting for an activity.
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Microsoft.Maui.ApplicationModel
{
	public static class AndroidPlatformExtensions
	{
		extension(Platform)
		{
			public static Activity CurrentActivity => Activity.Current;

			public static Context AppContext => Application.Context;

			/// <summary>Completes with the current activity once there is one.</summary>
			public static async Task<Activity> WaitForActivityAsync(CancellationToken cancelToken = default)
			{
				Activity activity;
				while ((activity = Activity.Current) == null)
					await Task.Delay(20, cancelToken);
				return activity;
			}
		}
	}
}
