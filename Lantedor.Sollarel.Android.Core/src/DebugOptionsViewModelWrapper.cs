#region

using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Mobile.Core.Mvvm;
using Lantedor.Sollarel.Mobile.Core.ViewModels;

#endregion

namespace Lantedor.Sollarel.Android.Core
{
  /// <summary>
  /// Screen for debug options. Setters write and notify only while a view model is present; getters
  /// then read false.
  /// </summary>
  public class DebugOptionsViewModelWrapper : ViewModelWrapperBase<DebugOptionsViewModelWrapper>
  {
    
    public bool ShowResolutionOnTiles
    {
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





    /// <summary>
    /// The locator address shown and edited; saved by SavePortalUriCommand.
    /// </summary>
    public string LocatorUri
    {
        get { return m_locatorUri; }
        set { m_locatorUri = value; RaisePropertyChanged(nameof(LocatorUri)); }
    }

    /// <summary>
    /// Whether push registration uses the development sender id (saved by SaveDevUseNotificationSetting).
    /// </summary>
    public bool UseDevSetupForNotifications { get; set; }

    public DebugOptionsViewModel ViewModel { get; private set; }

    public IViewCommand ResetToDefaultCommand { get; private set; }

    public IViewCommand SavePortalUriCommand { get; private set; }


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
      ResetToDefaultCommand = new ViewCommand(ResetToDefault);
      SavePortalUriCommand = new ViewCommand(SavePortalUri);
      m_locatorUri = ViewModel.LocatorServiceUri.ToString();
      UseDevSetupForNotifications = PersistentStore.Load<bool>(NotificationsHelper.StoreDevUseKey);
    }

    private string m_locatorUri;

    public void SaveDevUseNotificationSetting()
    {
        PersistentStore.Save(NotificationsHelper.StoreDevUseKey, UseDevSetupForNotifications);
    }

    /// <summary>
    /// Forgets the custom locator: the brand's locator is used again.
    /// </summary>
    private void ResetToDefault()
    {
        ViewModel.LocatorServiceUri = null;
        LocatorUri = ViewModel.LocatorServiceUri.ToString();
    }

    private void SavePortalUri()
    {
        System.Uri locatorUri;
        if (System.Uri.TryCreate(LocatorUri, System.UriKind.Absolute, out locatorUri))
            ViewModel.LocatorServiceUri = locatorUri;
        LocatorUri = ViewModel.LocatorServiceUri.ToString();
    }

    public void SaveEngineeringLogs()
    {
        EngineeringLogsUtils.SaveEngineeringLogs(NavigationProvider);
    }
        
    public void EmailEngineeringLogs()
    {
      EngineeringLogsUtils.SendEngineeringLogs(NavigationProvider);
    }

    public void ClearDevMode()
    {
      // Dev mode is cleared before leaving the screen.
      ViewModel.ClearDevMode();
      NavigationProvider.NavigateBack();
    }

    public void DoTheCrashThing()
    {
      // Throws on purpose so crash handling can be exercised; it must stay uncaught.
      throw new System.Exception("Crash for testing purposes");
    }

  }

}
