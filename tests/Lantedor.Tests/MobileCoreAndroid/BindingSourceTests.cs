using System.Collections.Generic;
using Xunit;

namespace Lantedor.Tests.MobileCoreAndroid
{
	[Collection("MobileCoreAndroid")]
	public class BindingSourceTests
	{
		public BindingSourceTests() { AndroidCoreSetup.NewContainer(); }

		[Fact]
		public void AnotherSourcesChangeOfAPropertyOfTheSameName_DoesNotReachTheBinding()
		{
			var users = new List<string>();
			var model = new SignInViewModel { User = "ann" };
			model.CreateDefaultBindingSet().BindAction<string>(users.Add, m => m.User, () => true);

			// Creating this model sets User on a different source. The binding must ignore that
			// change, so only "ann" (pushed when binding) and "eve" arrive.
			var other = new SignInViewModel { User = "bob" };
			model.User = "eve";

			Assert.Equal(new[] { "ann", "eve" }, users);
		}
	}
}
