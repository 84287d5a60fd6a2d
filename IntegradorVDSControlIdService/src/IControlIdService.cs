/*
 * Declares the callbacks a Control iD device calls on this service. These include liveness checks,
 * biometric image and template uploads, card and user identification requests, a user photo fetch
 * and pushed door, turnstile and template notifications. The .fcgi endpoints take a session query
 * value. Binary payloads arrive as a trailing Stream parameter holding the raw request body, while
 * the notification endpoints get JSON bound to typed objects.
 */
using System;
using System.Web;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.IO;

namespace IntegradorVDSControlIdService
{
    [ServiceContract]
    public interface IControlIdService
    {

        /// <summary>
        /// This liveness check returns an int serialized as JSON.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "device_is_alive.fcgi",
        Method = "POST",
        ResponseFormat = WebMessageFormat.Json)]
        int device_is_alive();


        /// <summary>
        /// This second liveness endpoint returns a raw Stream, letting the implementation choose
        /// the exact response bytes.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "api/notifications/device_is_alive",
        Method = "POST",
        BodyStyle = WebMessageBodyStyle.Bare)]
        Stream device_is_alive_Stream();


        /// <summary>
        /// The image size is given in the query, and the pixel data is the raw body in the last
        /// parameter, because WCF only binds a Stream when it is the final body parameter.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "new_biometric_image.fcgi?session={session}&device_id={device_id}&identifier_id={identifier_id}&width={width}&height={height}",
        Method = "POST",
        ResponseFormat = WebMessageFormat.Json)]
        response new_biometric_image(String session, long device_id, int identifier_id, int width, int height, Stream imagem);


        /// <summary>
        /// The template bytes come as the raw body rather than JSON.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "new_biometric_template.fcgi?session={session}&device_id={device_id}&identifier_id={identifier_id}",
        Method = "POST",
        ResponseFormat = WebMessageFormat.Json)]
        response new_biometric_template(String session, long device_id, int identifier_id, Stream template);


        [OperationContract]
        [WebInvoke(UriTemplate = "new_card.fcgi?session={session}",
        Method = "POST",
        ResponseFormat = WebMessageFormat.Json)]
        response new_card(String session, Stream stream);


        /// <summary>
        /// This call has no body, so only the session reaches the implementation.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "new_user_id_and_password.fcgi?session={session}",
        Method = "POST",
        ResponseFormat = WebMessageFormat.Json)]
        response new_user_id_and_password(String session);


        /// <summary>
        /// As a GET returning Stream, the image bytes go back unwrapped instead of as JSON.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "user_get_image.fcgi?session={session}&user_id={user_id}",
        Method = "GET",
        ResponseFormat = WebMessageFormat.Json)]
        Stream user_get_image(String session, int user_id);


        [OperationContract]
        [WebInvoke(UriTemplate = "/api/notifications/dao",
        Method = "POST",
        ResponseFormat = WebMessageFormat.Json)]
        void notifications_dao(dao_event dao_event);


        /// <summary>
        /// The turnstile event JSON is bound to a catra_event object.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/api/notifications/catra_event",
        Method = "POST",
        BodyStyle = WebMessageBodyStyle.Bare,
        RequestFormat = WebMessageFormat.Json,
        ResponseFormat = WebMessageFormat.Json)]
        void notifications_catra_event(catra_event catra_event);


        [OperationContract]
        [WebInvoke(UriTemplate = "fingerprint_create.fcgi",
        Method = "POST",
        BodyStyle = WebMessageBodyStyle.Bare,
        RequestFormat = WebMessageFormat.Json,
        ResponseFormat = WebMessageFormat.Json)]
        void fingerprint_create(fingerprint_create fingerprint_create);


        /// <summary>
        /// Template notifications are bound from JSON the same way as the turnstile events.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/api/notifications/template",
        Method = "POST",
        BodyStyle = WebMessageBodyStyle.Bare,
        RequestFormat = WebMessageFormat.Json,
        ResponseFormat = WebMessageFormat.Json)]
        void notifications_template(notification_template notification_template);


        /// <summary>
        /// The identification payload comes as a raw Stream and is parsed by the implementation.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "new_user_identified.fcgi?session={session}",
        Method = "POST",
        ResponseFormat = WebMessageFormat.Json)]
        response new_user_identified(String session, Stream stream);        
    }
}
