using System;
using Android.App;
using Android.Widget;
using Lantedor.Mobile.Core.Android.Mvvm;
using Xunit;

namespace Lantedor.Tests.MobileCoreAndroid
{
	public class SignInViewModel : BindingContext<SignInViewModel>
	{
		string m_user;
		bool m_remember;

		public SignInViewModel() { SignIn = new ViewCommand(() => SignIns++); }

		public string User
		{
			get => m_user;
			// Greeting is computed from m_user, so its change is raised explicitly for bindings on
			// Greeting.
			set { m_user = value; RaisePropertyChanged(); RaiseExplicitPropertyChanged(nameof(Greeting)); }
		}

		public bool Remember
		{
			get => m_remember;
			set { m_remember = value; RaisePropertyChanged(); }
		}

		public string Greeting => "Hello " + m_user;
		public IViewCommand SignIn { get; }
		public int SignIns { get; private set; }

		/// <summary>
		/// Changes are dispatched inline, so the assertions see view updates without waiting for
		/// the looper.
		/// </summary>
		protected override void RunOnUiThread(Action action) => action();
	}

	[Collection("MobileCoreAndroid")]
	public class BindingTests
	{
		public BindingTests() { AndroidCoreSetup.NewContainer(); }

		[Fact]
		public void ViewsFollowTheModelAndTwoWayViewsWriteBack()
		{
			var context = Application.Context;
			var user = new EditText(context);
			var greeting = new TextView(context);
			var remember = new CheckBox(context);
			var signIn = new Button(context);
			var model = new SignInViewModel { User = "ann" };
			var set = model.CreateDefaultBindingSet();
			set.BindTextField(user, m => m.User);
			set.BindOneWay(greeting, v => v.Text, m => m.Greeting);
			set.BindCompoundButton(remember, m => m.Remember);
			set.BindClickCommand(signIn, m => m.SignIn);

			// Binding pushes the model's current value into the view at once.
			Assert.Equal("ann", user.Text);
			user.Text = "bob";
			// The click checks the box. Setting Remember to false afterwards must uncheck it
			// again, which covers the model-to-view direction.
			remember.PerformClick();
			signIn.PerformClick();
			model.Remember = false;

			Assert.Equal("bob", model.User);
			Assert.Equal("Hello bob", greeting.Text);
			Assert.False(remember.Checked);
			Assert.Equal(1, model.SignIns);

			// Once the set is cleared, edits in the view must no longer reach the model.
			model.ClearBindingSet();
			user.Text = "eve";
			Assert.Equal("bob", model.User);
		}
	}
}
