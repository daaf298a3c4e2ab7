#pragma warning disable 1591

namespace Lantedor.Mobile.Core.Android.Security {
	
	
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public class Resource {
		
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public Resource() {
		}
		
		public class Attribute {
			
			static Attribute() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute() {
			}
		}
		
		public class String {
			
			public static int ApplicationName = 2130771968;
			
			public static int Hello = 2130771969;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
	}
}
#pragma warning restore 1591
