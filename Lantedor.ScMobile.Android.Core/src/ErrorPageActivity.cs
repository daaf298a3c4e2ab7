/*
 * Shows an error screen: it sets the security center logo and the error layout, then puts the
 * message from the launching intent's ErrorMessage extra into the error text view.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;

namespace Lantedor.ScMobile.Android.Core
{
	[Activity(Label = "@string/LabelErrorPageTitle", Theme = "@style/Lantedor.Styles.Error", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
	public class ErrorPageActivity : BaseActivity
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			ActionBar.SetLogo(Resource.Drawable.logosecuritycenter);
			
			SetContentView(Resource.Layout.error);

			var errorMessage = this.Intent.GetStringExtra(IntentParameterType.ErrorMessage);

			FindViewById<TextView>(Resource.Id.ErrorTextView).Text = errorMessage;
		}
	}
}
