using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;

using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Languages;

namespace Lantedor.Mobile.Net.Pap
{
    /// <summary>
    /// Enumeration which describes message state in replies
    /// </summary>
    public enum ResultNotificationMessageState
    {
        /// <summary>
        /// Push notification was rejected before being delivered to NIM.
        /// </summary>
        [XmlEnum("rejected")]
        Rejected,

        /// <summary>
        /// Push notification was accepted for delivery by a NIM.
        /// </summary>
        [XmlEnum("pending")]
        Pending,

        /// <summary>
        /// Push notification was delivered.
        /// </summary>
        [XmlEnum("delivered")]
        Delivered,

        /// <summary>
        /// Device is out of coverage.
        /// </summary>
        [XmlEnum("undeliverable")]
        Undeliverable,

        /// <summary>
        /// Push notification expired before reaching the device.
        /// </summary>
        [XmlEnum("expired")]
        Expired,

        /// <summary>
        /// Server was unable to properly handle push notification.
        /// </summary>
        [XmlEnum("aborted")]
        Aborted,

        /// <summary>
        /// Message reached device, but device was unable to handle push notification properly.
        /// </summary>
        [XmlEnum("timeout")]
        Timeout,

        /// <summary>
        /// Push notification was cancelled before being delivered.
        /// </summary>
        [XmlEnum("cancelled")]
        Canceled,

        /// <summary>
        /// Unknown error encountered.
        /// </summary>
        [XmlEnum("unknown")]
        Unknown,
    }

    /// <summary>
    /// Defines the type of entity for push access protocol.
    /// </summary>
    [XmlType(IncludeInSchema = false)]
    public enum PapControlEntityType
    {
        /// <summary>
        /// Entity is a push message.
        /// </summary>
        [XmlEnum("push-message")]
        PushMessage,

        /// <summary>
        /// Entity is a push response.
        /// </summary>
        [XmlEnum("push-response")]
        PushResponse,

        /// <summary>
        /// Entity is a bad message response.
        /// </summary>
        [XmlEnum("badmessage-response")]
        BadMessageResponse,
    }

    /// <summary>
    /// Delivery method of Pap Messages.
    /// </summary>
    public enum PapDeliveryMethod
    {
        /// <summary>
        /// Message delivery method confirmed.
        /// </summary>
        [XmlEnum("confirmed")]
        Confirmed,

        /// <summary>
        /// Message delivery method prefer confirmed delivery.
        /// </summary>
        [XmlEnum("preferconfirmed")]
        PreferConfirmed,

        /// <summary>
        /// Message delivery method unconfirmed.
        /// </summary>
        [XmlEnum("unconfirmed")]
        Unconfirmed,

        /// <summary>
        /// Message delivery method preference not specified.
        /// </summary>
        [XmlEnum("notspecified")]
        NotSpecified,
    }

    /// <summary>
    /// Priority of Pap Messages.
    /// </summary>
    public enum PapPriority
    {
        /// <summary>
        /// Message priority high.
        /// </summary>
        [XmlEnum("high")]
        High,

        /// <summary>
        /// Message priority medium.
        /// </summary>
        [XmlEnum("medium")]
        Medium,

        /// <summary>
        /// Message priority low.
        /// </summary>
        [XmlEnum("low")]
        Low,
    }
}
