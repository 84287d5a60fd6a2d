/*
 * Data shapes for JSON exchanged with plate-reading cameras and an access-control event source.
 * Plate alarms come in as RequestAlpha, which nests AlarmInfoPlate, then Result, then PlateResult.
 * Heartbeats and replies to whitelist commands come in as ReceiveHeartbeat. Outgoing add, delete
 * and query commands are built from ObjectAddPlate, ObjectDeletePlate and RequestWhiteList, and
 * replies go back as ReturnEvent or ObjectResponserHeartbeat. The only logic is
 * ResponseOperacaoWhiteList.Sucesso; every other member is a plain property.
 */
using Integrador;
using MiveMex;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Web;

namespace IntegradorVDSControlIdService
{
    /// <summary>
    /// A whitelist entry that inherits carnum, startime and endtime, plus the module it belongs to
    /// (IP, local device id, module id), its last operation and an optional reference time. Because
    /// it derives from AddPlate, it can go straight into AddWhiteList.add_Data.
    /// </summary>
    public class PlateModulo : AddPlate
    {
        public string ipModulo { get; set; }
        public int dispositivo_id_local { get; set; }
        public int modulo_id { get; set; }
        public string ultima_operacao { get; set; }
        public DateTime? dt_referencia { get; set; }
    }

    /// <summary>
    /// Groups the plates sent in one batch with their operation names, the Exclusao flag and the
    /// send time.
    /// </summary>
    class LotePlacasEnviado
    {
        public List<PlateModulo> Itens { get; set; }
        public List<string> Operacoes { get; set; }
        public bool Exclusao { get; set; }
        public DateTime DtEnvio { get; set; }
    }

    /// <summary>
    /// Has no members, so marking something with it only adds metadata.
    /// </summary>
    class HttpPostAttribute : Attribute
    {

    }

    /// <summary>
    /// Root of a plate alarm body: the JSON has a single top-level AlarmInfoPlate object, and as a
    /// [DataContract] type only its [DataMember] property is bound.
    /// </summary>
    [DataContract]
    public class RequestAlpha
    {
        [DataMember]
        public AlarmInfoPlate AlarmInfoPlate { get; set; }
    }

    public class AlarmInfoPlate
    {
        public int channel { get; set; }
        [JsonProperty("deviceName")]
        public string deviceName { get; set; }
        public string ipaddr { get; set; }
        public Result result { get; set; }
        public string serialno { get; set; }
    }

    /// <summary>
    /// Nests the rectangle under a "RECT" key, matching the property name.
    /// </summary>
    public class Location
    {
        public RECT RECT { get; set; }
    }

    /// <summary>
    /// Plate rectangle in the picture, in pixels.
    /// </summary>
    public class RECT
    {
        public int left { get; set; }
        public int top { get; set; }
        public int right { get; set; }
        public int bottom { get; set; }
    }

    /// <summary>
    /// One plate reading: the plate text and the camera's timestamp in Unix seconds.
    /// </summary>
    public class PlateResult
    {
        public string license { get; set; }
        public TimeStamp timeStamp { get; set; }
        public Location location { get; set; }
        public RadarSpeed radarSpeed { get; set; }
    }

    /// <summary>
    /// The camera's keepalive; its presence alone marks the camera online.
    /// </summary>
    public class Heartbeat
    {
    }

    public class RadarSpeed
    {
        public Speed Speed { get; set; }
    }

    public class Result
    {
        public PlateResult PlateResult { get; set; }
    }

    public class Speed
    {
        public int PerHour { get; set; }
        public int Direction { get; set; }
    }

    public class TimeStamp
    {
        public Timeval Timeval { get; set; }
    }

    /// <summary>
    /// Two integers named after the POSIX timeval pair of seconds and microseconds.
    /// </summary>
    public class Timeval
    {
        public int sec { get; set; }
        public int usec { get; set; }
    }


    /// <summary>
    /// Reply to a plate alarm, sent wrapped in ReturnEvent so the JSON key is
    /// Response_AlarmInfoPlate.
    /// </summary>
    public class ResponseAlarmInfoPlate
    {
        public string info { get; set; }
        public string content { get; set; }
        public string is_pay { get; set; }
        public List<SerialDatum> serialData { get; set; }
    }

    public class ReturnEvent
    {
        public ResponseAlarmInfoPlate Response_AlarmInfoPlate { get; set; }
    }

    /// <summary>
    /// One serial-channel payload: channel number, data string and its length.
    /// </summary>
    public class SerialDatum
    {
        public int serialChannel { get; set; }

        public string data { get; set; }

        public int dataLen { get; set; }
    }

    /// <summary>
    /// One type reads several kinds of camera message: each property is a possible top-level key,
    /// so only the one present in a message is filled and the rest stay null.
    /// </summary>
    [DataContract]
    public class ReceiveHeartbeat
    {
        [DataMember]
        public Heartbeat heartbeat { get; set; }

        [DataMember]
        public ResponseWhiteList Response_whiteList { get; set; }

        [DataMember]
        public ResponseOperacaoWhiteList Response_AddWhiteList { get; set; }

        [DataMember]
        public ResponseOperacaoWhiteList Response_DelWhiteList { get; set; }

        [DataMember]
        public ResponseOperacaoWhiteList Response_DeleteWhiteList { get; set; }
    }

    /// <summary>
    /// Marked IsRequired = false so a reply missing any of these keys still deserializes.
    /// </summary>
    [DataContract]
    public class ResponseOperacaoWhiteList
    {
        // Alguns firmwares retornam "reponse" com erro, outros retornam "response". Aceitamos os dois.
        [DataMember(IsRequired = false)]
        public string reponse { get; set; }

        [DataMember(IsRequired = false)]
        public string response { get; set; }

        [DataMember(IsRequired = false)]
        public string serialno { get; set; }

        /// <summary>
        /// Takes reponse first and uses response only when reponse is null, then trims it and
        /// compares it to "ok" ignoring case. For example, reponse null and response " OK " gives
        /// true; both null gives false; reponse "erro" with response "ok" gives false, because
        /// reponse wins.
        /// </summary>
        public bool Sucesso
        {
            get
            {
                var status = reponse ?? response;
                return string.Equals(status?.Trim(), "ok", StringComparison.OrdinalIgnoreCase);
            }
        }
    }


    /// <summary>
    /// Reply to a heartbeat, sent wrapped in ObjectResponserHeartbeat; shutoff and snapnow are
    /// strings, not booleans.
    /// </summary>
    public class ResponseHeartbeat
    {
        public string info { get; set; }
        public List<SerialDatum> serialData { get; set; }
        public string shutoff { get; set; }
        public string snapnow { get; set; }
    }

    public class ObjectResponserHeartbeat
    {
        public ResponseHeartbeat Response_Heartbeat { get; set; }
    }

    /// <summary>
    /// A whitelist entry whose validity bounds are strings, so the date format is whatever the
    /// caller writes.
    /// </summary>
    public class AddPlate
    {
        public string carnum { get; set; }

        public string startime { get; set; }

        public string endtime { get; set; }
    }

    public class AddWhiteList
    {
        public List<AddPlate> add_Data { get; set; }
    }

    /// <summary>
    /// Serializes as {"addWhiteList":{"add_Data":[...]}}.
    /// </summary>
    public class ObjectAddPlate
    {
        public AddWhiteList addWhiteList { get; set; }
    }

    public class DelDatum
    {
        public string carnum { get; set; }
    }

    public class DeleteWhiteList
    {
        public List<DelDatum> del_data { get; set; }
    }

    /// <summary>
    /// Serializes as {"deleteWhiteList":{"del_data":[{"carnum":...}]}}; a delete needs only the
    /// plate.
    /// </summary>
    public class ObjectDeletePlate
    {
        public DeleteWhiteList deleteWhiteList { get; set; }
    }

    public class Datum
    {
        public string carnum { get; set; }
        public string startime { get; set; }
        public string endtime { get; set; }
        public string utf8carnum { get; set; }
    }

    /// <summary>
    /// One page of a whitelist query: totalList, the returned entries, and the same paging fields
    /// that WhiteList sends.
    /// </summary>
    public class ResponseWhiteList
    {
        public int totalList { get; set; }
        public List<Datum> data { get; set; }
        public int queryNumList { get; set; }
        public int listPosition { get; set; }
        public string serialno { get; set; }
    }

    /// <summary>
    /// Serializes as {"whiteList":{"queryNumList":n,"listPosition":p}}.
    /// </summary>
    public class RequestWhiteList
    {
        public WhiteList whiteList { get; set; }
    }

    public class WhiteList
    {
        public int queryNumList { get; set; }
        public int listPosition { get; set; }
    }

    [DataContract]
    public class Request
    {
        /// <summary>
        /// Maps the JSON key "event", a C# keyword, onto the Event property.
        /// </summary>
        [DataMember(Name = "event")]
        public Event Event { get; set; }
    }

    /// <summary>
    /// Access-control event; date and time stay strings, so parsing is left to the consumer.
    /// </summary>
    public class Event
    {
        [DataMember]
        public Device device { get; set; }
        [DataMember]
        public Target target { get; set; }
        [DataMember]
        public string id { get; set; }
        [DataMember]
        public string type { get; set; }
        [DataMember]
        public string type_code { get; set; }
        [DataMember]
        public string name { get; set; }
        [DataMember]
        public string name_code { get; set; }
        [DataMember]
        public string detail { get; set; }
        [DataMember]
        public string data { get; set; }
        [DataMember]
        public string result { get; set; }
        [DataMember]
        public string info      { get; set; }
        [DataMember]
        public string user      { get; set; }
        [DataMember]
        public string user_uuid { get; set; }
        [DataMember]
        public string date { get; set; }
        [DataMember]
        public string time { get; set; }
        [DataMember]
        public string car_name { get; set; }
        [DataMember]
        public string car_brand { get; set; }
        [DataMember]
        public string car_plate { get; set; }
        [DataMember]
        public string car_color { get; set; }
    }

    public class Target
    {
        public string name { get; set; }
        public string uuid { get; set; }
        public string sector { get; set; }
    }

    [DataContract]
    public class teste
    {
        /// <summary>
        /// Private, but DataContractSerializer still includes non-public members marked
        /// [DataMember].
        /// </summary>
        [DataMember]
        string mensagem { get; set; }
    }

    /// <summary>
    /// Identifies the sending device by client id, integration code and serial number.
    /// </summary>
    public class Device
    {
        public string clientId { get; set; }
        public string codigoIntegracaoCondominio { get; set; }
        public string serialNumber { get; set; }
    }
}
