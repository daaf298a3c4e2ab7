/*
 * Exposes a debug options view model to bindings. Two toggles read and write its settings. Its
 * commands save or email engineering logs through the navigation provider, clear developer mode
 * and leave the screen, or throw an exception on demand.
 */
#region

using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Mobile.Core.Mvvm;
using Lantedor.ScMobile.Core.ViewModels;

#endregion

namespace Lantedor.ScMobile.Android.Core
{
  public class DebugOptionsViewModelWrapper : ViewModelWrapperBase<DebugOptionsViewModelWrapper>
  {
    
    public bool ShowResolutionOnTiles
    {
      // Reads false when no view model is present; in that case the setter ignores the value and
      // raises no change notification.
      get { return ViewModel != null && ViewModel.ShowResolutionOnTiles; }
      set
      {
        if (ViewModel != null)
        {
          ViewModel.ShowResolutionOnTiles = value;
          RaisePropertyChanged(nameof(ShowResolutionOnTiles));
        }
      }
    }


    public bool AllowScreenCapture
    {
        get
        {
            // The inverse of SecuredScreen: a secured screen means capture is not allowed, and a
            // missing view model also reads as not allowed.
            return !(ViewModel?.SecuredScreen ?? true);
        }
        set
        {
            if (ViewModel != null)
            {
                ViewModel.SecuredScreen = !value;
                RaisePropertyChanged(nameof(AllowScreenCapture));
            }
        }
    }


    public DebugOptionsViewModel ViewModel { get; private set; }


    public IViewCommand SaveEngLogsCommand { get; private set; }
    public IViewCommand EmailEngLogsCommand { get; private set; }
    public IViewCommand ClearDevModeCommand { get; private set; }

    public IViewCommand CrashCommand { get; private set; }

    public DebugOptionsViewModelWrapper(INavigationProvider navigationProvider)
      : base(navigationProvider)
    {
      ViewModel = new DebugOptionsViewModel();

            SaveEngLogsCommand = new ViewCommand(SaveEngineeringLogs);
      EmailEngLogsCommand = new ViewCommand(EmailEngineeringLogs);
      ClearDevModeCommand = new ViewCommand(ClearDevMode);
      
      CrashCommand = new ViewCommand(DoTheCrashThing);
    }

    public void SaveEngineeringLogs()
    {
        EngineeringLogsUtils.SaveEngineeringLogs(NavigationProvider);
    }
        
    public void EmailEngineeringLogs()
    {
      EngineeringLogsUtils.SendEngineeringLogs(NavigationProvider);
    }

    /// <summary>
    /// Clears developer mode on the view model first, then closes this screen.
    /// </summary>
    public void ClearDevMode()
    {
      ViewModel.ClearDevMode();
      NavigationProvider.NavigateBack();
    }

    /// <summary>
    /// Throws an unhandled exception from a command, so a crash can be triggered on demand.
    /// </summary>
    public void DoTheCrashThing()
    {
      throw new System.Exception("Crash for testing purposes");
    }

  }

}
