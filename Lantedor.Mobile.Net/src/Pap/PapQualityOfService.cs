using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Lantedor.Mobile.Net.Pap
{
/// <summary>
    /// This element encapsulates parameters dealing with the quality
    /// of service aspects of Push Message delivery. The attributes as defined
    /// below.  All attributes are optional, and may be ignored by
    /// the deliverer. Support for any or all of the attributes is deliverer-specific
    /// and should be verified by the pusher against the deliverer.
    /// </summary>
    /// <remarks>
    /// Start:   qos ?
    /// ?priority  = (high | medium | low)         "?" = [0..1]
    /// ?delivery-method  = (confirmed | preferconfirmed | unconfirmed | notspecified)
    /// ?network = uri (* | mediatype | otherURI)
    /// ?network-required  = (true | false)
    /// ?bearer = uri (* | defined wap bearers | otherURI)
    /// ?bearer-required = (true | false)
    ///  End
    /// </remarks>
    [XmlRoot("quality-of-service", IsNullable=true)]
    public class PapQualityOfService
    {
        /// <summary>
        /// Push Initiator web service will handle this quality delivery. Acceptable values are enumeration defined in <see cref="PapPriority"/>.
        /// This is optional attribute. Default value is <code>Medium</code>.
        /// </summary>
        [DefaultValue(PapPriority.Medium)]
        [XmlAttribute("priority")]
        public PapPriority Priority { get; set; }

        /// <summary>
        /// Browser (client device) handling the push must acknowledge receipt (or acceptance) 
        /// of the document if this attribute is set to confirmed or preferconfirmed.
        /// Acceptance: Acknowledgement by the client device that it will attempt to 
        /// deliver the content, but does not indicate receipt by user. 
        /// If delivery is not accepted with <see cref="PapDeliveryMethod.Confirmed"/>, the pusher should repeat the request at a later time (and 
        /// has the option to include different network, bearer, priority parameters). 
        /// If <see cref="PapDeliveryMethod.PreferConfirmed"/> is selected, the pusher may assume non-confirmed delivery followed with <code>internal</code>
        /// notification delivery if confirmation is not received and the user agent accepts the alternative. The alternative delivery 
        /// is transparent to the pusher. 
        /// If this attribute i sset to <see cref="PapDeliveryMethod.Unconfirmed"/> (or the device does not support the requested <see cref="PapDeliveryMethod"/> 
        /// type), delivery acknowledgement happens when a delivery is attempted to the browser and the result of the attempt is 
        /// reported back in Result-Notification through <code>application-indication</code> attribute. When non-confirmed 
        /// notification is available, a device-generated internal notification is also sent in addition to the pusher-specified 
        /// notification. 
        /// This attribute is optional. The default value is <see cref="PapDeliveryMethod.NotSpecified"/>
        /// </summary>
        /// <remarks>
        /// If the client browser (device) does not pay attention to or support the specified document 
        /// delivery method (acceptance or confirmation), this attribute is ignored and the document is sent using the client-specified 
        /// default mechanism.
        /// </remarks>
        [XmlAttribute("delivery-method")]
        [DefaultValue(PapDeliveryMethod.NotSpecified)]
        public PapDeliveryMethod DeliveryMethod { get; set; }


        /// <summary>
        /// This attribute specifies a network preferred for the delivery of the content within the push document. 
        /// The network is  referred to by a token value, or an external token definition location in URI format which refers to Network Token 
        /// definition(s). 
        /// The Network attribute is optional and is not specified as part of the Quality-of-Service element and therefore is 
        /// ignored when not specified. The browser may choose a different network from the one specified in the push. When this attribute is 
        /// not specified the push proxy is free to choose any available network. 
        /// The Network-Required attribute allows the pusher to indicate that the proxy must use a specified network to deliver the 
        /// content. If this attribute is set to true, and the specified network is not available or supported by the push proxy, the push 
        /// request is not be accepted. 
        /// See the OMA Push Architecture document for description of robust behavior with this attribute and how to induce 
        /// re-delivery and re-evaluation of available delivery paths. Note that the network could be in the form of a bearer element, such as GSM. 
        /// Examples: http://foo/wapnetwork.xml, GSM.
        /// </summary>
        [DefaultValue(null)]
        [XmlAttribute("network")]
        public string Network { get; set; }

        /// <summary>
        /// This attribute specifies whether the referenced network is required for content delivery. 
        /// The attribute is optional and only revelant in conjunction with the Network atttribute. 
        /// A default value of <code>false</code> is implied (if Network attribute is not specified).
        /// </summary>
        [DefaultValue(false)]
        [XmlAttribute("network-required")]
        public bool NetworkRequired { get; set; }
        
        /// <summary>
        /// This attribute specifies a WAP Bearer that is preferred for the push. The bearer is referred to by a bearer token value or an external bearer type definition location defined in URI format. 
        /// Bearer is defined and encoded as described in OMA regardless of the Network usage.
        /// The bearer attribute is optional and is not specified as part of the Quality-of-Service and therefore ignored if not specified 
        /// (or the bearer is not supported by the push proxy, see <code>bearer-required</code>). The browser may choose a different bearer from 
        /// the one specified in the push model. When this attribute is not specified, the push proxy is free to choose any supported bearer. 
        /// The Bearer-Required attribute allows the pusher to indicate that the push proxy must use the specified bearer to deliver the 
        /// content. If this attribute is set to true, and the specified bearer is not available or supported by the push proxy, the push 
        /// request is not accepted. 
        /// See the OMA Push Architecture document for recommendations on how to construct robust push messages with this 
        /// attribute and how to induce re-delivery and re-evaluation of available delivery paths when a specific bearer (e.g. SMS) is not 
        /// supported. 
        /// Examples: http://foo.example/bearers.xml, GSM_USSD
        /// </summary>
        [XmlAttribute("bearer")]
        [DefaultValue(null)]
        public string Bearer { get; set; }
        
        /// <summary>
        /// This attribute specifies whether the specified bearer is required for content delivery. 
        /// The default is <code>false</code>.
        /// </summary>
        [DefaultValue(false)]
        [XmlAttribute("bearer-required")]
        public bool BearerRequired { get; set; }

        /// <summary>
        /// The constructor assigns the same values the DefaultValue attributes declare, so
        /// XmlSerializer omits these attributes from output until a caller changes them.
        /// </summary>
        public PapQualityOfService()
        {
            this.Priority = PapPriority.Medium;
            this.DeliveryMethod = PapDeliveryMethod.NotSpecified;

            this.NetworkRequired = false;
            this.BearerRequired = false;

            this.Network = null;
            this.Bearer = null;
        }

        /// <summary>
        /// Equality is by value over all six attributes and is delegated to operator ==, so Equals
        /// and == never disagree.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is PapQualityOfService && this == (PapQualityOfService) obj;
        }

        /// <summary>
        /// XOR of the fields that == compares, so two equal instances always hash alike. A null
        /// Network or Bearer contributes nothing, the same as leaving it out.
        /// </summary>
        public override int GetHashCode()
        {
            Int32 hashcode = 0;
            // XOR is order-free and self-cancelling, so some distinct settings collide. That costs
            // only speed in hash tables, never correctness.
            hashcode = hashcode ^ Priority.GetHashCode();
            hashcode = hashcode ^ DeliveryMethod.GetHashCode();
            if(Network != null)
            {
                hashcode = hashcode ^ Network.GetHashCode();
            }
            hashcode = hashcode ^ NetworkRequired.GetHashCode();
            if(Bearer != null)
            {
                hashcode = hashcode ^ Bearer.GetHashCode();
            }
            hashcode = hashcode ^ BearerRequired.GetHashCode();

            return hashcode;
        }

        /// <summary>
        /// The casts to object force a reference null test. Writing a == null here would call this
        /// operator again and recurse until the stack overflows.
        /// </summary>
        public static bool operator == (PapQualityOfService a, PapQualityOfService b)
        {
            if((object) a == null)
            {
                return ((object) b == null);
            }
            // A null b fails at this point, so every later line can read b's members without a
            // null check.
            if(((object) b == null) || !a.Priority.Equals(b.Priority) || !a.DeliveryMethod.Equals(b.DeliveryMethod))
            {
                return false;
            }
            // Two null Networks count as equal. Non-null values use string equality, which is
            // ordinal and case-sensitive, so "GSM" and "gsm" differ.
            if((a.Network == null) ? (b.Network != null) : !a.Network.Equals(b.Network))
            {
                return false;
            }
            if ((a.Bearer == null) ? (b.Bearer != null) : !a.Bearer.Equals(b.Bearer))
            {
                return false;
            }

            // The required flags are compared even when Network or Bearer is null, so they still
            // count towards equality.
            return (a.BearerRequired == b.BearerRequired) && (a.NetworkRequired == b.NetworkRequired);
        }

        public static bool operator != (PapQualityOfService a, PapQualityOfService b)
        {
            return !(a == b);
        }
    }
}
