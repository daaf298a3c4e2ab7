using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Lantedor.Mobile.Net.Pap
{
    /// <summary>
    /// This element encapsulates the response message sent from the pusher to the push proxy indicating approval to send a result notification message of the specified level.
    /// </summary>
    /// <remarks>
    /// 	<code>
    /// 		result-response 
    /// 		push-id, code
    /// 		address +
    /// 	</code>
    /// 	<para><c>push-id</c> id of the original push message</para>
    /// 	<para><c>code</c> HTTP compliant code (200, 401, 404, etc)</para>
    /// 	<para><c>address</c> push proxy-specific address format to notify</para>
    /// </remarks>
    [XmlRoot("resultnotification-response")]
    public class PapResultNotificationResponse
    {
        /// <summary>
        /// hidden constructor
        /// </summary>
        private PapResultNotificationResponse()
        {
        }

        /// <summary>
        /// Only this assembly may build a response, and it must carry a real push id and an
        /// address. The parameterless constructor exists for XmlSerializer alone.
        /// </summary>
        internal PapResultNotificationResponse(Guid pushId, int code, PapAddress address)
        {
            // Guid.Empty is the value a default or unparsed id takes, so it is rejected like a
            // missing one.
            if (Guid.Empty.Equals(pushId))
            {
                throw new ArgumentException("pushId cannot be null or empty", "pushId");
            }

            if (address == null)
            {
                throw new ArgumentNullException("address");
            }

            this.PushId = pushId;
            // The code is not range-checked. Any int is accepted, including values outside the
            // HTTP status ranges.
            this.Code = code;
            this.Address = address;
        }

        /// <summary>
        /// Push id of the original push message
        /// </summary>
        [XmlAttribute("push-id")]
        public Guid PushId { get; set; }

        /// <summary>
        /// This attribute defines the processing Status code as specified in HTTP specification.
        /// </summary>
        /// <seealso href="http://www.faqs.org/rfcs/rfc2616.html"> HTTP 1.1 Specification, Status codes 200 to 299 indicate success, 300 to 399 – forwarding action to the target resource (or alternate),
        /// 400 to 499 – specific client-errors and 500 to 599 to be used for specific that the most recent request has failed on the server end.</seealso>
        [XmlAttribute("code")]
        public int Code { get; set; }

        /// <summary>
        /// This attribute defines an optional description text associated to the Status code. This text is suitable to be displayed to the user. The language is specified by xml:lang attribute defined in HTTP specification.
        /// </summary>
        [DefaultValue(null)]
        [XmlAttribute("desc")]
        public string Description { get; set; }

        /// <summary>
        /// <see cref="PapAddress"/> carried by Result Notification Response.
        /// </summary>
        [XmlElement("address")]
        public PapAddress Address { get; set; }

    }
}
