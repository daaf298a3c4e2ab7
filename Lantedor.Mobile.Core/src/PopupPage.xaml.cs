/*
 * Content page that offers the back button to a ViewModelBase binding context first; if
 * OnAndroidBackButtonPressed returns true, the press is consumed, otherwise default handling runs.
 */
namespace Lantedor.Mobile.Core;

using Mvvm;

public partial class PopupPage : ContentPage
{
    public PopupPage()
    {
        InitializeComponent();
    }

    protected override bool OnBackButtonPressed()
    {
        if (BindingContext is ViewModelBase vmb)
        {
            if (vmb.OnAndroidBackButtonPressed())
            {
                return true;
            }
        }

        return base.OnBackButtonPressed();
    }
}
