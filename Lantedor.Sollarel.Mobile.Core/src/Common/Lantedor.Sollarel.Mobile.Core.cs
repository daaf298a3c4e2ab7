/*
 * Holds the shared data types and services for notification schedules, notification feature flags,
 * stored credentials, app settings and bearer-token login. NotificationService calls the injected
 * notification proxy and copies each result into model objects. Failures go through
 * RestApiToNotificationExceptionConverter, so callers see a NotificationServiceException with an
 * ErrorStatus. NotificationFeatureFlagUpdateHelper exposes a handler that, once attached to the
 * logon-succeeded event, fetches feature flags through the service and saves them under
 * NotificationFeatures.StoreKey. IdentityService keeps one bearer token under a lock and asks the
 * STS endpoint for a new one only when the cached token has passed its shortened expiry. The
 * services resolve their dependencies in their constructors, so the container must be set up
 * before any of them is created.
 */
using AutoMapper;
using Lantedor.Mobile.Core;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.Mobile.Core.Security;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.Sollarel.Mobile.Core;
using Lantedor.Sollarel.Mobile.Core.Authentication.V2;
using Lantedor.Sollarel.Mobile.Core.Common;
using Lantedor.Sollarel.Mobile.Core.Common.Notifications;
using Lantedor.Sollarel.Mobile.Core.RestApi;
using Lantedor.Sollarel.Mobile.Core.RestCommands.Notifications;
using Lantedor.Sollarel.Mobile.Core.RestCommands.STS;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using DependencyAttribute = Lantedor.Mobile.Core.IoC.DependencyAttribute;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
namespace Lantedor.Sollarel.Mobile.Core.Common
{
    /// <summary>
    /// Serialized with XmlSerializer as a SollarelUserSite element, and each property becomes a
    /// child element of the same name.
    /// </summary>
    [XmlRoot("SollarelUserSite", IsNullable = false)]
    public class SollarelUserSiteEntity : SollarelEntity
    {
        [XmlElement("AccountId", IsNullable = false)]
        public int AccountId { get; set; }

        [XmlElement("AccountName", IsNullable = false)]
        public string AccountName { get; set; }

        [XmlElement("IsAccountSuspended", IsNullable = false)]
        public bool IsAccountSuspended { get; set; }

        [XmlElement("IsActive", IsNullable = false)]
        public bool IsActive { get; set; }

        /// <summary>
        /// This is the only element marked nullable, so a null date is written as an xsi:nil
        /// element rather than being left out.
        /// </summary>
        [XmlElement("LastLogonDate", IsNullable = true)]
        public DateTime? LastLogonDate { get; set; }

        [XmlElement("PersonId", IsNullable = false)]
        public int PersonId { get; set; }

        [XmlElement("UserId", IsNullable = false)]
        public int UserId { get; set; }

        [XmlElement("UserName", IsNullable = false)]
        public string UserName { get; set; }

        [XmlElement("UserRole", IsNullable = false)]
        public SollarelUserRole UserRole { get; set; }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor. It sets both strings to empty and
        /// the role to Undefined, so a new instance never holds null strings before deserialization
        /// fills it in.
        /// </summary>
        public SollarelUserSiteEntity()
            : base(SollarelEntityType.UserSite, true)
        {
            AccountName = string.Empty;
            UserName = string.Empty;
            UserRole = SollarelUserRole.Undefined;
        }

        /// <summary>
        /// Throws ArgumentNullException for an empty account name or user name as well as a null
        /// one. The ids, flags and date are stored without any check.
        /// </summary>
        public SollarelUserSiteEntity(int accountId, string accountName, bool isAccountSuspended, bool isActive,
                 DateTime? lastLogonDate, int personId, int userId, string username, SollarelUserRole userRole)
            : base(SollarelEntityType.UserSite, true)
        {
            if (string.IsNullOrEmpty(accountName))
                throw new ArgumentNullException(nameof(accountName));
            if (string.IsNullOrEmpty(username))
                throw new ArgumentNullException(nameof(username));
            AccountId = accountId;
            AccountName = accountName;
            IsAccountSuspended = isAccountSuspended;
            IsActive = isActive;
            LastLogonDate = lastLogonDate;
            PersonId = personId;
            UserId = userId;
            UserName = username;
            UserRole = userRole;
        }
    }
}
namespace Lantedor.Sollarel.Mobile.Core.Common
{
    public class NotificationFeatureFlagUpdateHelper : INotificationFeatureFlagUpdateHelper
    {
        /// <summary>
        /// The delegate is created once and kept in this field, so every read of
        /// LoginSuccessfulEventHandler returns the same instance, and unsubscribing with it removes
        /// what was subscribed.
        /// </summary>
        private readonly EventHandler<MobileServerLogonSucceeded> m_loginSuccessfulHandler;

        public EventHandler<MobileServerLogonSucceeded> LoginSuccessfulEventHandler => m_loginSuccessfulHandler;

        [Dependency]
        private INotificationService NotificationService { get; set; }

        [Dependency]
        private IPersistentStore PersistentStore { get; set; }

        /// <summary>
        /// Dependencies are resolved before the handler is stored, so NotificationService and
        /// PersistentStore are already set by the time any logon event can reach OnLoginSuccessful.
        /// </summary>
        public NotificationFeatureFlagUpdateHelper()
        {
            this.ResolveAllDependencies();
            m_loginSuccessfulHandler = OnLoginSuccessful;
        }

        /// <summary>
        /// Being async void, this handler cannot pass exceptions back to whoever raised the event,
        /// so every failure is caught and logged here. When the service returns null or no flags,
        /// an empty NotificationFeatures is still saved, and that replaces any flags stored
        /// earlier.
        /// </summary>
        private async void OnLoginSuccessful(object sender, MobileServerLogonSucceeded e)
        {
            try
            {
                var featuresModel = await NotificationService.GetNotificationFeaturesAsync();
                var features = new NotificationFeatures();

                if (featuresModel?.FeatureFlags != null && featuresModel.FeatureFlags.Count > 0)
                {
                    foreach (var featureFlag in featuresModel.FeatureFlags)
                        features.FeatureFlags.Add(featureFlag.Key, featureFlag.Value);
                }

                PersistentStore.Save(NotificationFeatures.StoreKey, features);
            }
            catch (Exception ex)
            {
                Logger.TraceError("FeatureFlagUpdateHelper error {0}", ex);
            }
        }
    }
}
namespace Lantedor.Sollarel.Mobile.Core.Common
{
    /// <summary>
    /// Wraps the notification proxy. It turns command results into plain models, and each failure
    /// reaches the caller as a NotificationServiceException.
    /// </summary>
    public class NotificationService : INotificationService
    {
        [Dependency]
        private INotificationFilterFrontEndProxy NotificationProxy { get; set; }

        public NotificationService()
        {
            this.ResolveAllDependencies();
        }

        /// <summary>
        /// A null model is rejected before the try block, so the ArgumentNullException reaches the
        /// caller as it is instead of being converted.
        /// </summary>
        public async Task<NotificationScheduleModel> CreateUpdateNotificationScheduleAsync(Guid entityId,
            NotificationSourceEventType sourceEventType, NotificationScheduleModel notificationModel)
        {
            if (notificationModel == null)
            {
                throw new ArgumentNullException(nameof(notificationModel));
            }

            try
            {
                var commandResult = await NotificationProxy.SetNotificationScheduleAsync(entityId, sourceEventType, notificationModel);
                if (!commandResult.Succeeded)
                {
                    Logger.TraceError("NotificationService CreateUpdateNotificationScheduleAsync failed : {0}", commandResult.Error);
                    // Throwing here hands the error to the catch below, which logs it a second
                    // time and converts it.
                    throw commandResult.Error;
                }

                var result = commandResult.Result;
                // The proxy result is copied into a new model whose Schedules list is always a
                // fresh, non-null list, one entry per returned schedule.
                var resultModel = new NotificationScheduleModel
                {
                    AlwaysEnabled = result.AlwaysEnabled,
                    EntityId = result.EntityId,
                    Schedules = new List<ScheduleModel>()
                };

                foreach (var schedule in result.Schedules)
                {
                    resultModel.Schedules.Add(new ScheduleModel
                    {
                        Days = schedule.Days,
                        EndTime = schedule.EndTime,
                        IsEnabled = schedule.IsEnabled,
                        StartTime = schedule.StartTime
                    });
                }

                return resultModel;
            }
            catch (Exception ex)
            {
                Logger.TraceError("NotificationScheduleViewModel CreateUpdateNotificationScheduleAsync failed : {0}", ex);
                // The converter returns an existing NotificationServiceException unchanged and
                // wraps any other exception, keeping it as the inner exception.
                throw RestApiToNotificationExceptionConverter.ConvertToNotificationServiceException(ex);
            }
        }

        public async Task<NotificationFeatureModel> GetNotificationFeaturesAsync()
        {
            try
            {
                var commandResult = await NotificationProxy.GetNotificationFeaturesAsync();
                if (!commandResult.Succeeded)
                {
                    Logger.TraceError("NotificationService GetNotificationFeaturesAsync failed : {0}", commandResult.Error);
                    throw commandResult.Error;
                }

                // Relies on the shared AutoMapper instance having a map from
                // NotificationFeatureResult to NotificationFeatureModel. If that map is missing,
                // Map throws, and the catch converts the error to Unknown.
                var mapper = ConfigAutoMapperFactory.SharedMapperInstance;
                return mapper.Map<NotificationFeatureResult, NotificationFeatureModel>(commandResult.Result);
            }
            catch (Exception ex)
            {
                Logger.TraceError("NotificationScheduleViewModel GetNotificationFeaturesAsync failed : {0}", ex);
                throw RestApiToNotificationExceptionConverter.ConvertToNotificationServiceException(ex);
            }
        }

        /// <summary>
        /// Has three outcomes: a copied model on success, a default empty model when the server
        /// answers 404, and null when cancellation was requested. Any other failure throws a
        /// NotificationServiceException.
        /// </summary>
        public async Task<NotificationScheduleModel> LoadNotificationScheduleAsync(Guid entityId,
            NotificationSourceEventType sourceEventType, CancellationToken cancellationToken)
        {
            try
            {
                var commandResult = await NotificationProxy
                    .GetNotificationScheduleAsync(entityId, sourceEventType, cancellationToken);

                // Checked after the await, so a result that arrived after cancellation was
                // requested is dropped and null is returned. Callers must handle null. An
                // exception thrown by the proxy goes to the catch instead, and since it is not a
                // RestApiResponseException it gets ErrorStatus Unknown.
                if (cancellationToken.IsCancellationRequested)
                {
                    Logger.TraceWarning("NotificationService LoadNotificationScheduleAsync cancelled");
                    return null;
                }

                if (!commandResult.Succeeded)
                {
                    // A 404 means no schedule is stored for the entity. It is answered with a
                    // default model: AlwaysEnabled false, no schedules and the requested entityId.
                    // For example, ErrorCode 404 returns that model, while 409 falls through and
                    // is converted with status Conflict.
                    var exception = commandResult.Error as RestApiResponseException;
                    if (exception?.ErrorCode == ((int)HttpStatusCode.NotFound))
                    {
                        return new NotificationScheduleModel
                        {
                            AlwaysEnabled = false,
                            Schedules = new List<ScheduleModel>(),
                            EntityId = entityId
                        };
                    }

                    Logger.TraceError("NotificationService LoadNotificationScheduleAsync failed : {0}", commandResult.Error);
                    // The exception converted here is caught by the outer catch, logged again and
                    // returned unchanged by the converter, because it is already a
                    // NotificationServiceException.
                    throw RestApiToNotificationExceptionConverter.ConvertToNotificationServiceException(commandResult.Error);
                }

                var result = commandResult.Result;
                var resultModel = new NotificationScheduleModel
                {
                    AlwaysEnabled = result.AlwaysEnabled,
                    EntityId = result.EntityId,
                    Schedules = new List<ScheduleModel>()
                };

                foreach (var schedule in result.Schedules)
                {
                    resultModel.Schedules.Add(new ScheduleModel
                    {
                        Days = schedule.Days,
                        EndTime = schedule.EndTime,
                        IsEnabled = schedule.IsEnabled,
                        StartTime = schedule.StartTime
                    });
                }

                return resultModel;
            }
            catch (Exception ex)
            {
                Logger.TraceError("NotificationScheduleViewModel LoadNotificationScheduleAsync failed : {0}", ex);
                throw RestApiToNotificationExceptionConverter.ConvertToNotificationServiceException(ex);
            }
        }
    }
}
namespace Lantedor.Sollarel.Mobile.Core.Common
{
    /// <summary>
    /// Carries a NotificationServiceErrorStatus so callers can branch on the kind of failure rather
    /// than on the inner exception type.
    /// </summary>
    public class NotificationServiceException : Exception
    {
        public NotificationServiceErrorStatus ErrorStatus { get; set; }

        public NotificationServiceException()
        {
        }

        public NotificationServiceException(string message, Exception ex) : base(message, ex)
        {
        }
    }
}
namespace Lantedor.Sollarel.Mobile.Core.Common
{
    public static class RestApiToNotificationExceptionConverter
    {
        /// <summary>
        /// Already-converted exceptions are returned as they are. Any other exception is wrapped
        /// with its message and kept as the inner exception. The status is Conflict for REST code
        /// 409, ServiceUnavailable for 503, and Unknown for every other code or for a non-REST
        /// exception.
        /// </summary>
        public static NotificationServiceException ConvertToNotificationServiceException(Exception ex)
        {
            // This check stops double wrapping when an exception converted inside a try block
            // reaches the same method's catch.
            if (ex is NotificationServiceException notificationEx)
            {
                return notificationEx;
            }

            var exception = new NotificationServiceException(ex.Message, ex);
            var restApiEx = ex as RestApiResponseException;
            if (restApiEx == null)
            {
                exception.ErrorStatus = NotificationServiceErrorStatus.Unknown;
                return exception;
            }

            switch (restApiEx.ErrorCode)
            {
                case (int)HttpStatusCode.Conflict:
                    exception.ErrorStatus = NotificationServiceErrorStatus.Conflict;
                    break;

                case (int)HttpStatusCode.ServiceUnavailable:
                    exception.ErrorStatus = NotificationServiceErrorStatus.ServiceUnavailable;
                    break;

                default:
                    exception.ErrorStatus = NotificationServiceErrorStatus.Unknown;
                    break;
            }

            return exception;
        }
    }
}
namespace Lantedor.Sollarel.Mobile.Core.Common
{
    /// <summary>
    /// Only EncryptedMobileKey and Username are data members, so data contract serialization writes
    /// the mobile key only in its encrypted form.
    /// </summary>
    [DataContract]
    public class SollarelCredential
    {
        public const string StoreKey = "SollarelCredential";

        /// <summary>
        /// Both key properties read and write this one PasswordString. Setting either one replaces
        /// it, and both getters return null until a key has been set.
        /// </summary>
        private PasswordString m_mobileKey;

        public string DecryptedMobileKey
        {
            get
            {
                return m_mobileKey == null
                    ? null
                    : m_mobileKey.DecryptedContent;
            }
            set
            {
                // Wraps the value as plaintext, so PasswordString is told the content still needs
                // encrypting.
                m_mobileKey = new PasswordString(value, contentIsEncrypted: false);
            }
        }

        [DataMember]
        public string EncryptedMobileKey
        {
            get
            {
                return m_mobileKey == null
                    ? null
                    : m_mobileKey.EncryptedContent;
            }
            set
            {
                // Deserialization assigns through this setter, which marks the value as already
                // encrypted. A round trip through serialization therefore restores the same key
                // without encrypting it a second time.
                m_mobileKey = new PasswordString(value, contentIsEncrypted: true);
            }
        }

        [DataMember]
        public string Username { get; set; }

        public SollarelCredential()
        {
            //Public constructor.
        }

        /// <summary>
        /// Rejects a null or empty username. isEncrypted tells PasswordString whether mobileKey is
        /// cipher text or plaintext, and the key itself is not checked.
        /// </summary>
        public SollarelCredential(string username, string mobileKey, bool isEncrypted)
        {
            if (string.IsNullOrEmpty(username))
                throw new ArgumentNullException(nameof(username));
            Username = username;
            m_mobileKey = new PasswordString(mobileKey, isEncrypted);
        }
    }
}
namespace Lantedor.Sollarel.Mobile.Core.Common
{
    /// <summary>
    /// The data contract gives lowercase wire names, so the object serializes as "device" with
    /// "type", "id", "osversion" and "softwareversion" members.
    /// </summary>
    [DataContract(Name = "device")]
    public class SollarelDeviceInfo
    {
        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "osversion")]
        public string OsVersion { get; set; }

        [DataMember(Name = "softwareversion")]
        public string SoftwareVersion { get; set; }
    }
}
namespace Lantedor.Sollarel.Mobile.Core.Common
{
    /// <summary>
    /// Pairs a resource name with its REST base address. IdentityService reads RestUrl from the STS
    /// endpoint to build its token request.
    /// </summary>
    public class SollarelEndPoint
    {
        public string ResourceName { get; set; }
        public Uri RestUrl { get; set; }

        public SollarelEndPoint()
        {
        }
    }
}
namespace Lantedor.Sollarel.Mobile.Core.Common
{
    public class SollarelEndPointException : Exception
    {
        public SollarelEndPointException()
        {
        }

        public SollarelEndPointException(string message) : base(message)
        {
        }

        public SollarelEndPointException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
namespace Lantedor.Sollarel.Mobile.Core.Common
{
    public static class SollarelErrorMessageHelper
    {
        /// <summary>
        /// Each key is a sentence fragment that is removed from portal messages by being replaced
        /// with an empty string.
        /// </summary>
        internal static readonly Dictionary<string, string> Replacements = new Dictionary<string, string>
        {
            {" to access your Sollarel system from a mobile device. Go to https://app.portal.example to create your mobile authentication key.", string.Empty},
            {". If you do not have a Sollarel account, go to http://www.portal.example to find out more about Sollarel.", string.Empty}
        };

        /// <summary>
        /// Applies every replacement in turn, and message must not be null because Replace is
        /// called on it. If no fragment was found, the result equals the input and defaultValue is
        /// returned instead. So a message with neither fragment yields defaultValue, and a message
        /// with one yields the shortened text.
        /// </summary>
        public static string CleanPortalMessage(string message, string defaultValue)
        {
            var replacedMessages = Replacements.Keys.Aggregate(
                message,
                (current, toReplace) => current.Replace(toReplace, Replacements[toReplace]));

            return replacedMessages == message ? defaultValue : replacedMessages;
        }
    }
}
namespace Lantedor.Sollarel.Mobile.Core.Common
{
    /// <summary>
    /// Holds either an error or user data. The error constructor leaves UserRole at its default and
    /// UserId at 0, and the success constructor leaves Error null.
    /// </summary>
    public class SollarelLoginResult
    {
        public Exception Error { get; private set; }
        /// <summary>
        /// Derived only from Error, so a result built with a null error counts as a success.
        /// </summary>
        public bool Succeeded => Error == null;

        public SollarelUserRole UserRole { get; private set; }

        public int UserId { get; set; }

        public string DisplayName { get; set; }

        public SollarelLoginResult(Exception error)
        {
            Error = error;
        }

        public SollarelLoginResult(SollarelUserRole userRole, int userId, string displayName)
        {
            UserRole = userRole;
            UserId = userId;
            DisplayName = displayName;
        }
    }
}
namespace Lantedor.Sollarel.Mobile.Core.Common
{
    /// <summary>
    /// ExpirationDateTime is an absolute local time. IdentityService sets it to a point earlier
    /// than the server's real expiry.
    /// </summary>
    public class SollarelSecurityToken
    {
        public string AccessToken { get; set; }

        public DateTime ExpirationDateTime { get; set; }

        public string TokenType { get; set; }

        public SollarelSecurityToken()
        {
        }
    }
}
namespace Lantedor.Sollarel.Mobile.Core.Common
{
    [DataContract]
    public class SollarelSettings
    {
        public const int DefaultPageSize = 10;

        /// <summary>
        /// Static, so it is shared by every settings instance. It is not a data member, so it is
        /// never persisted and has to be set again at startup.
        /// </summary>
        public static Uri WhiteLabelLocatorServiceUri { get; set; }
        public static readonly string StoreKey = "SollarelSettings";

        private Uri m_customLocatorServiceUri;

        [DataMember]
        public bool DebugModeEnabled { get; set; }

        [DataMember]
        public bool TestModeEnabled { get; set; }

        /// <summary>
        /// Takes the first non-null value in this order: the custom URI, then the white-label URI,
        /// then the built-in default, so the getter never returns null. Assigning null restores the
        /// fallbacks. Because the serializer reads this getter, the effective fallback address is
        /// written out and comes back on load as a custom value.
        /// </summary>
        [DataMember]
        public Uri LocatorServiceUri
        {
            get
            {
                if (m_customLocatorServiceUri != null)
                {
                    return m_customLocatorServiceUri;
                }

                if (WhiteLabelLocatorServiceUri != null)
                {
                    return WhiteLabelLocatorServiceUri;
                }

                return new Uri("https://locator.portal.example/");
            }
            set
            {
                m_customLocatorServiceUri = value;
            }
        }

        [DataMember]
        public bool ShowResolutionOnTiles { get; set; }

        [DataMember]
        public string LastShownDate { get; set; }

        /// <summary>
        /// Copies only the custom URI, so a clone without one still falls back to the white-label
        /// or default address exactly as the original does. new Uri(base, string.Empty) yields a
        /// separate Uri for the same address.
        /// </summary>
        public SollarelSettings Clone()
        {
            var clone = new SollarelSettings();
            if (m_customLocatorServiceUri != null)
            {
                clone.LocatorServiceUri = new Uri(m_customLocatorServiceUri, string.Empty);
            }
            clone.DebugModeEnabled = DebugModeEnabled;
            clone.TestModeEnabled = TestModeEnabled;
            clone.ShowResolutionOnTiles = ShowResolutionOnTiles;
            clone.LastShownDate = LastShownDate;
            return clone;
        }
    }
}
namespace Lantedor.Sollarel.Mobile.Core.Common
{
    public static class SollarelUserRoleConverter
    {
        /// <summary>
        /// Matching ignores case and accepts either a name or a numeric code. "Client" or "1" gives
        /// EndUser, "INTEGRATOR" or "2" gives Integrator, and anything else, including null or "3",
        /// gives Undefined.
        /// </summary>
        public static SollarelUserRole Convert(string roleAsString)
        {
            if (String.Equals(roleAsString, "client", StringComparison.OrdinalIgnoreCase) || String.Equals(roleAsString, "1", StringComparison.OrdinalIgnoreCase))
            {
                return SollarelUserRole.EndUser;
            }
            if (String.Equals(roleAsString, "integrator", StringComparison.OrdinalIgnoreCase) || String.Equals(roleAsString, "2", StringComparison.OrdinalIgnoreCase))
            {
                return SollarelUserRole.Integrator;
            }

            return SollarelUserRole.Undefined;
        }
    }
}

namespace Lantedor.Sollarel.Mobile.Core.Common
{
    /// <summary>
    /// When produced by NotificationService, Schedules is always a non-null list and EntityId comes
    /// from the server, or from the request in the 404 case.
    /// </summary>
    public class NotificationScheduleModel
    {
        public bool AlwaysEnabled { get; set; }
        public Guid EntityId { get; set; }

        public List<ScheduleModel> Schedules { get; set; }
    }
}
namespace Lantedor.Sollarel.Mobile.Core.Common
{
    public class ScheduleModel
    {
        public List<DayOfWeek> Days { get; set; }

        public TimeSpan EndTime { get; set; }
        public bool IsEnabled { get; set; }

        public TimeSpan StartTime { get; set; }
    }
}
namespace Lantedor.Sollarel.Mobile.Core.Common.Notifications
{
    [DataContract]
    public class NotificationFeatures
    {
        /// <summary>
        /// Key under which NotificationFeatureFlagUpdateHelper saves the flags after each
        /// successful logon.
        /// </summary>
        public static readonly string StoreKey = "NotificationFeatures";

        [DataMember]
        public Dictionary<NotificationFeatureEnum, bool> FeatureFlags { get; set; }

        public NotificationFeatures()
        {
            FeatureFlags = new Dictionary<NotificationFeatureEnum, bool>();
        }

        /// <summary>
        /// Builds a new dictionary and copies each entry, so adding or changing flags on the clone
        /// leaves the original untouched. The values are bools, so nothing is shared between the
        /// two.
        /// </summary>
        public NotificationFeatures Clone()
        {
            Dictionary<NotificationFeatureEnum, bool> featureFlags = new Dictionary<NotificationFeatureEnum, bool>();
            foreach (var item in FeatureFlags)
            {
                featureFlags.Add(item.Key, item.Value);
            }
            return new NotificationFeatures() { FeatureFlags = featureFlags };
        }
    }
}
namespace Lantedor.Sollarel.Mobile.Core.Common.Notifications
{
    /// <summary>
    /// Same shape as ScheduleModel: enabled days plus a start and end time of day.
    /// </summary>
    public class NotificationSchedule
    {
        public List<DayOfWeek> Days { get; set; }

        public TimeSpan EndTime { get; set; }
        public bool IsEnabled { get; set; }

        public TimeSpan StartTime { get; set; }
    }
}
namespace Lantedor.Sollarel.Mobile.Core.Authentication.V2
{
    /// <summary>
    /// Gets bearer tokens from the STS endpoint with the mobile key grant and caches the latest one
    /// until its shortened expiry.
    /// </summary>
    public class IdentityService : IIdentityService
    {
        [Dependency]
        private IEndPointProvider EndPointProvider { get; set; }

        /// <summary>
        /// Guards m_token in ForgetToken, in the cache check and in the refresh. GetToken and
        /// SetToken read and write the field without taking it.
        /// </summary>
        private object m_lock = new object();
        private readonly string m_whiteLabelStsClientId;
        private readonly string m_whiteLabelStsClientSecret;
        private const string MobileKeyGrantType = "mobilekey";
        private SollarelSecurityToken m_token;

        public IdentityService(string whiteLabelStsClientId, string whiteLabelStsClientSecret)
        {
            this.ResolveAllDependencies();
            m_whiteLabelStsClientId = whiteLabelStsClientId;
            m_whiteLabelStsClientSecret = whiteLabelStsClientSecret;
        }

        public void ForgetToken()
        {
            lock(m_lock)
            {
                m_token = null;
            }
        }

        /// <summary>
        /// Returns the cached token while its expiry is still in the future, and otherwise requests
        /// a new one, returning null if that fails. The lock is released before the await, so two
        /// callers that find an expired token can both send a request, and the last stored token
        /// wins.
        /// </summary>
        public async Task<SollarelSecurityToken> GetSecurityTokenAsync(ISollarelLoginCredentials credentials)
        {
            if (credentials == null)
                throw new ArgumentNullException(nameof(credentials));

            lock(m_lock)
            {
                // With no token cached, the null-conditional comparison yields null, which is not
                // greater than 0, so control falls through to a fresh request.
                if (m_token?.ExpirationDateTime.CompareTo(DateTime.Now) > 0)
                {
                    return m_token;
                }
            }

            if (await GetSecurityTokenInternalAsync(credentials))
                return m_token;

            return null;
        }

        internal SollarelSecurityToken GetToken()
        {
            return m_token;
        }

        internal void SetToken(SollarelSecurityToken token)
        {
            m_token = token;
        }

        private async Task<bool> GetSecurityTokenInternalAsync(ISollarelLoginCredentials credentials)
        {
            var stsEndPoint = await EndPointProvider.GetStsEndPointAsync();
            // The credentials' username and password become the connection info for the STS URL,
            // together with the grant type and the white-label client id and secret.
            var command = new GetBearerTokenCommand(
                new SollarelConnectionInfo(credentials.Username, credentials.Password, stsEndPoint.RestUrl, "application/xml", "en", string.Empty),
                MobileKeyGrantType,
                m_whiteLabelStsClientId,
                m_whiteLabelStsClientSecret);
            var result = await command.ExecuteAsync();
            if (result.Succeeded)
            {
                var securityToken = result.Result;
                if (!String.IsNullOrEmpty(securityToken?.AccessToken))
                {
                    lock (m_lock)
                    {
                        // Keep the token for only three quarters of its lifetime.
                        var approximateExpiration = securityToken.Expiration * 0.75;
                        // With an Expiration of 3600, the token is reused for 2700 seconds.
                        // DateTime.Now is local time here, matching the comparison in
                        // GetSecurityTokenAsync.
                        m_token = new SollarelSecurityToken()
                        {
                            AccessToken = securityToken.AccessToken,
                            TokenType = securityToken.TokenType,
                            ExpirationDateTime = DateTime.Now.AddSeconds(approximateExpiration)
                        };
                    }
                    return true;
                }
            }
            // Reached when the command failed or returned no access token. In both cases the
            // cached token is left as it was.
            Logger.TraceError("channelId: {0} - IdentityService: Failed to get bearer token from sts service", result.ChannelId);
            return false;
        }
    }
}

namespace Lantedor.Sollarel.Mobile.Core.Authentication.V2
{
    /// <summary>
    /// Raised after a successful server logon. NotificationFeatureFlagUpdateHelper's handler takes
    /// this message type as its event argument.
    /// </summary>
    public class MobileServerLogonSucceeded : InternalMessage
    {
        public MobileServerLogonSucceeded(object sender) : base(sender)
        {

        }
    }
}
namespace Lantedor.Sollarel.Mobile.Core.Authentication.V2
{
    public class MobileUserConnectionInfo
    {
        public int AccountId { get; set; }

        public string AccountName { get; set; }

        public ConnectionInfo ConnectionInfo { get; set; }

        public int UserId { get; set; }

        /// <summary>
        /// Stores the values as given, with no null or range checks.
        /// </summary>
        public MobileUserConnectionInfo(int userId, int accountId, string accountName, ConnectionInfo connectionInfo)
        {
            UserId = userId;
            AccountId = accountId;
            AccountName = accountName;
            ConnectionInfo = connectionInfo;
        }
    }
}
