/*
 * Data contracts for the messages exchanged with the access devices. Each DataContract class
 * serializes its DataMember members under their own names exactly as written, so renaming or
 * recasing a member changes the wire format. The response class wraps a result and its actions,
 * and is the reply to identification calls. The catra_event, dao_event (with object_access_log and
 * access_log), notification_template and fingerprint_create classes are the notification bodies
 * that ControlIdService reads. EventNotificationAlert and ANPR use XmlSerializer attributes
 * instead, and ResponseBioT plus the generic EventBioT<TData>/Events<TData> envelope carry a
 * payload whose type is chosen per use.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Xml.Serialization;

namespace IntegradorVDSControlIdService
{
    /// <summary>
    /// Reply envelope holding a single result. Denial replies from ControlIdService set event 3,
    /// empty strings, portal_id 0 and an empty actions array.
    /// </summary>
    [DataContract]
    public class response
    {
        [DataMember]
        public result result;
    }

    [DataContract]
    public class result
    {
        /// <summary>
        /// The verbatim identifier lets the member and its wire name be "event" although event is a
        /// C# keyword. ControlIdService sets 7 on granted replies, 3 on denials and 2 from the
        /// template endpoint.
        /// </summary>
        [DataMember]
        public int @event { get; set; }
        [DataMember]
        public int user_id { get; set; }
        [DataMember]
        public string user_name { get; set; }
        [DataMember]
        public bool user_image { get; set; }
        /// <summary>
        /// Filled by GerarHash: either "" or the SHA-1 digest bytes decoded as text with the
        /// default encoding, not a hex string.
        /// </summary>
        [DataMember]
        public string user_image_hash { get; set; }
        [DataMember]
        public int portal_id { get; set; }
        /// <summary>
        /// Denial replies send an empty array here rather than null.
        /// </summary>
        [DataMember]
        public actions[] actions { get; set; }
        [DataMember]
        public string message { get; set; }
    }

    [DataContract]
    public class DeviceIsAlive
    {
        [DataMember]
        public long access_logs { get; set; }
        [DataMember]
        public long device_id { get; set; }
        [DataMember]
        public long time { get; set; }
    }

    [DataContract]
    public class actions
    {
        [DataMember]
        public string action { get; set; }
        [DataMember]
        public string parameters { get; set; }
    }

    /// <summary>
    /// Turn details inside catra_event. TratarEventoCatracaEvent compares name with "GIVE UP",
    /// "TURN LEFT" and "TURN RIGHT", and time holds Unix seconds that GetDate converts to UTC.
    /// </summary>
    [DataContract]
    public class @event
    {
        [DataMember]
        public int type { get; set; }
        [DataMember]
        public string name { get; set; }
        [DataMember]
        public long time { get; set; }
    }

    /// <summary>
    /// Turnstile turn notification. Its device_id is the key into
    /// NotificationManager.Instance.items, which pairs the turn with a pending identification.
    /// </summary>
    [DataContract]
    public class catra_event
    {
        [DataMember]
        public @event @event { get; set; }
        [DataMember]
        public long device_id { get; set; }
        [DataMember]
        public long time { get; set; }
    }

    [DataContract]
    public class secbox_event
    {
        [DataMember]
        public secbox secbox { get; set; }
        [DataMember]
        public long device_id { get; set; }
        [DataMember]
        public long time { get; set; }
    }

    [DataContract]
    public class secbox
    {
        [DataMember]
        public long id { get; set; }
        [DataMember]
        public bool open { get; set; }
    }

    /// <summary>
    /// Card notification with numeric values, unlike access_log, which carries card_value as a
    /// string.
    /// </summary>
    [DataContract]
    public class new_card
    {
        [DataMember]
        public long card_value { get; set; }
        [DataMember]
        public long device_id { get; set; }
        [DataMember]
        public long identifier_id { get; set; }
        [DataMember]
        public long time { get; set; }
    }

    /// <summary>
    /// One access log row. Several ids are strings: portal_id is parsed with int.Parse to pick the
    /// output (default 1), and user_id is matched as text against MoradorModulo.userid.
    /// identifier_id packs three ASCII letters and a number that GetOrigemEvento unpacks, and time
    /// is in Unix seconds.
    /// </summary>
    [DataContract]
    public class access_log
    {
        [DataMember]
        public long id { get; set; }
        [DataMember]
        public long time { get; set; }
        [DataMember]
        public int @event { get; set; }
        [DataMember]
        public long device_id { get; set; }
        [DataMember]
        public long identifier_id { get; set; }
        [DataMember]
        public string user_id { get; set; }
        [DataMember]
        public string portal_id { get; set; }
        [DataMember]
        public string identification_rule_id { get; set; }
        [DataMember]
        public string card_value { get; set; }
        [DataMember]
        public string qrcode_value { get; set; }
        [DataMember]
        public string pin_value { get; set; }
        [DataMember]
        public string confidence { get; set; }
        [DataMember]
        public string mask { get; set; }
        [DataMember]
        public int log_type_id { get; set; }
        [DataMember]
        public string uhf_tag { get; set; }
    }

    /// <summary>
    /// The service only processes entries whose object is "access_logs".
    /// </summary>
    [DataContract]
    public class object_access_log
    {
        [DataMember]
        public string @object { get; set; }
        [DataMember]
        public string type { get; set; }
        [DataMember]
        public access_log values { get; set; }
    }

    /// <summary>
    /// Access notification. Only object_changes[0] is read, and the top-level device_id is
    /// preferred over the one inside values when it is greater than 0.
    /// </summary>
    [DataContract]
    public class dao_event
    {
        [DataMember]
        public object_access_log[] object_changes { get; set; }
        [DataMember]
        public long device_id { get; set; }
        [DataMember]
        public long time { get; set; }
    }

    /// <summary>
    /// Offline capture: the template string is forwarded unchanged as templateImage64 in the
    /// BiometriaCapturada pipe message.
    /// </summary>
    [DataContract]
    public class notification_template
    {
        [DataMember]
        public long user_id { get; set; }
        [DataMember]
        public int finger_type { get; set; }
        [DataMember]
        public string template { get; set; }
        [DataMember]
        public long device_id { get; set; }
        [DataMember]
        public long time { get; set; }
    }

    [DataContract]
    public class fingerprint
    {
        [DataMember]
        public string image { get; set; }
        [DataMember]
        public int width { get; set; }
        [DataMember]
        public int height { get; set; }
    }

    /// <summary>
    /// Online capture: only fingerprints[0] is read, and its image is decoded from base64 together
    /// with its width and height.
    /// </summary>
    [DataContract]
    public class fingerprint_create
    {
        [DataMember]
        public long user_id { get; set; }
        [DataMember]
        public int finger_type { get; set; }
        [DataMember]
        public long device_id { get; set; }
        [DataMember]
        public fingerprint[] fingerprints { get; set; }
    }

    /// <summary>
    /// Every member is typed string, including ids, flags and time.
    /// </summary>
    [DataContract]
    public class user_identified
    {
        [DataMember]
        public string device_id { get; set; }
        [DataMember]
        public string identifier_id { get; set; }
        [DataMember]
        public string @event { get; set; }
        [DataMember]
        public string user_id { get; set; }
        [DataMember]
        public string duress { get; set; }
        [DataMember]
        public string face_mask { get; set; }
        [DataMember]
        public string time { get; set; }
        [DataMember]
        public string portal_id { get; set; }
        [DataMember]
        public string uuid { get; set; }
        [DataMember]
        public string block_read_data { get; set; }
        [DataMember]
        public string block_read_error { get; set; }
        [DataMember]
        public string card_value { get; set; }
        [DataMember]
        public string qrcode_value { get; set; }
        [DataMember]
        public string pin_value { get; set; }
        [DataMember]
        public string user_has_image { get; set; }
        [DataMember]
        public string user_name { get; set; }
        [DataMember]
        public string password { get; set; }
        [DataMember]
        public string confidence { get; set; }
        [DataMember]
        public string log_type_id { get; set; }
        [DataMember]
        public string registration { get; set; }
        [DataMember]
        public string remote_interlock_state { get; set; }
        [DataMember]
        public string component_id { get; set; }
    }

    /// <summary>
    /// Read with XmlSerializer rather than DataContract, so element names must match the XmlElement
    /// names exactly, including case.
    /// </summary>
    [XmlRoot("EventNotificationAlert")]
    public class EventNotificationAlert
    {
        [XmlElement("ipAddress")]
        public string ipAddress { get; set; }
        [XmlElement("dateTime")]
        public string dateTime { get; set; }
        [XmlElement("eventState")]
        public string eventState { get; set; }
        [XmlElement("eventDescription")]
        public string eventDescription { get; set; }
        [XmlElement("ANPR")]
        public ANPR ANPR { get; set; }
    }

    public class ANPR
    {
        [XmlElement("licensePlate")]
        public string licensePlate { get; set; }
        [XmlElement("country")]
        public string country { get; set; }
        /// <summary>
        /// Typed int, so the element text must be an integer.
        /// </summary>
        [XmlElement("confidenceLevel")]
        public int confidenceLevel { get; set; }
    }

    /// <summary>
    /// Public fields rather than properties. The three-argument constructor sets all of them, and
    /// the parameterless one leaves them at their defaults.
    /// </summary>
    [DataContract]
    public class ResponseBioT
    {
        [DataMember]
        public string message;

        [DataMember]
        public int code;

        [DataMember]
        public string auth;

        public ResponseBioT(string message, int code, string auth)
        {
            this.message = message;
            this.code = code;
            this.auth = auth;
        }

        public ResponseBioT()
        {
        }
    }

    /// <summary>
    /// Generic envelope: TData is the payload type of every entry in Events, and Time is kept as
    /// text.
    /// </summary>
    [DataContract]
    public class EventBioT<TData>
    {
        [DataMember]
        public Events<TData>[] Events;

        [DataMember]
        public string Time;
    }

    [DataContract]
    public class Events<TData>
    {
        [DataMember]
        public string Action;

        [DataMember]
        public string Code;

        [DataMember]
        public TData Data;

        [DataMember]
        public int Index;

        [DataMember]
        public string PhysicalAddress;

        [DataMember]
        public string Time;
    }
}
