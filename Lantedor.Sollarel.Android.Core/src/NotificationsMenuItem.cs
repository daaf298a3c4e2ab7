/*
 * A notifications entry of the navigation menu, with id 1008 and never shown as an action. It is
 * always enabled. Its visibility is recomputed on each read from the authentication provider and
 * the navigation provider's browsing state. Executing it opens the notifications page and passes
 * along the current parent entity, serialized as XML, when there is one.
 */
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Sollarel.Mobile.Core;
using Lantedor.Sollarel.Mobile.Core.Authentication.V2;
using Lantedor.Sollarel.Mobile.Core.Common;
using Android.Views;
using System.Collections.Generic;

namespace Lantedor.Sollarel.Android.Core
{
    public class NotificationsMenuItem : NavMenuItem
    {
        #region Properties
        public override bool Enabled => true;

        [Dependency]
        public IPersistentStore PersistentStore { get; set; }

        public override bool Visible
        {
            get
            {
                // The provider is resolved on every read. Without one, or without current
                // credentials, the entry stays hidden.
                var authProvider = DependencyResolver.Container.Resolve<ISollarelAuthenticationProvider>();

                if ( authProvider == null )
                    return false;

                // True only at the Security Center entity level.
                var isSecurityCenterEntityLevel = NavigationProvider.CurrentEntityBrowserLevel == SollarelEntityBrowserLevel.SecurityCenterEntity;

                // With no parent entity the role check passes. With a parent it starts as failing
                // and passes only if the parent yields EndUser.
                var roleAllowed       = true;
                if( NavigationProvider.CurrentParentEntity != null)
                {
                    roleAllowed       = false;
                    SollarelUserRole role = SollarelUserRole.Undefined;
                    // User sites and client accounts carry their own role. A parent of any type
                    // other than these and Unknown keeps Undefined and so hides the entry.
                    if( NavigationProvider.CurrentParentEntity.SollarelEntityType == SollarelEntityType.UserSite )
                    {
                        role = (NavigationProvider.CurrentParentEntity as SollarelUserSiteEntity).UserRole;
                    }
                    else if( NavigationProvider.CurrentParentEntity.SollarelEntityType == SollarelEntityType.ClientAccount )
                    {
                        role = (NavigationProvider.CurrentParentEntity as SollarelClientAccountEntity).UserRole;
                    }
                    else if( NavigationProvider.CurrentParentEntity.SollarelEntityType == SollarelEntityType.Unknown )
                    {
                        // A MyCloudSystem parent always counts as admin (the Sollarel core has no such entity: never met).
                        role = SollarelUserRole.EndUser;
                    }

                    if (role == SollarelUserRole.EndUser)
                    {
                        roleAllowed = true;
                    }
                }

                // The entry is hidden when the navigation provider is exactly a
                // CameraNotificationSettingsActivity. Equals on the types does not match
                // subclasses.
                var noFilterMenu      = !NavigationProvider.GetType().Equals(typeof(CameraNotificationSettingsActivity));

                // All four conditions must hold. For example, an end user at the Security Center
                // entity level, with credentials and a different navigation provider, sees the
                // entry.
                return authProvider.CurrentSollarelCredentials != null && isSecurityCenterEntityLevel && noFilterMenu && roleAllowed;
            }
        }

        #endregion Properties
        #region Constructors

        public NotificationsMenuItem( INavigationProvider navProvider )
            : base( navProvider, 1008, Resource.String.MenuNotifications, 0, ShowAsAction.Never )
        {

        }

        #endregion Constructors

        #region Methods

        public override void OnExecute()
        {
            var activityParameters = new List<IntentParameter>();
            // The parent entity travels as an XML string intent parameter. Without a parent, the
            // page opens with no parameters.
            if( NavigationProvider.CurrentParentEntity != null )
            {
                var serializedParent = CameraBrowserViewModel.XmlSerialize( NavigationProvider.CurrentParentEntity );
                activityParameters.Add( new IntentParameter( IntentParameterType.CurrentBrowsingParentEntity, serializedParent ) );
                NavigationProvider.NavigateToActivity( ViewsProvider.NotificationsPageType, activityParameters, false );
            }
            else
            {
                NavigationProvider.NavigateToActivity( ViewsProvider.NotificationsPageType, false );
            }
        }

        #endregion
    }
}
