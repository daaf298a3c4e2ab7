/*
 * An InternalMessage that carries its sender and a single Android View, assigned once in the
 * constructor.
 */
using Android.Views;

namespace Lantedor.Sollarel.Android.Core
{
	public class SetTouchInterceptionExemptionEvent : Lantedor.Mobile.Core.Messaging.InternalMessage
	{
	    public View ExemptedView { get; private set; }

	    public SetTouchInterceptionExemptionEvent(object sender, View exemptedView) : base(sender)
	    {
	        ExemptedView = exemptedView;
	    }
    }
}
