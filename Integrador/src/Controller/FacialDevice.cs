/*
 * Defines the data shapes for fingerprint capture and template registration, card lists,
 * token-based card and user search results, batch face and user insertion, and event payloads.
 * Most types are passive property bags nested inside one another. For example,
 * Cadastrar_Template_bio holds AccessFingerprint entries, and each of those carries a
 * FingerprintPacket. ReturnSearchCardFromToken is the one type with logic: it filters its card
 * list by comparing card numbers to user IDs.
 */
using Integrador.Controller;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Integrador.Controller
{
    [JsonObject("data")]
    public class data
    {

        public bool CollectResult { get; set; }
        public string FingerprintData { get; set; }

        public FingerprintPacket FingerprintPacket { get; set; }

    }
    [JsonObject("Info")]
    public class info
    {
        public string FingerPrintName { get; set; }

        public string ReaderID { get; set; }
        public string UserID { get; set; }
    }

    [JsonObject("data")]
    public class data_start_capture_bio_template
    {
        
        public string Type { get; set; }
        public info info { get; set; }

    }

    public class AccessFingerprint
    {
        public string UserID { get; set; }
        public FingerprintPacket FingerprintPacket { get; set; }
    }

    public class FingerprintPacket
    {
        public int Length { get; set; }
        public int Count { get; set; }

        public int DuressIndex { get; set; }
    }

    public class Cadastrar_Template_bio
    {
        public List<string> vecPackets { get; set; }

        public List<AccessFingerprint> AccessFingerprints { get; set; }
    }

    public class Evento_Bio
    {

        public string Name { get; set; }
        public int UTC { get; set; }
        public string UserID { get; set; }


    }


    public class Status_capture_template_bio
    {
        public int CaptureTimes { get; set; }
        public bool CollectResult { get; set; }
        public int ErrorCode { get; set; }
    }

    public class CardList
    {
        public string UserID { get; set; }
        public string CardNo { get; set; }
        public int CardType { get; set; }
        public int CardStatus { get; set; }
    }
    public class RequestAddCard
    {
        public List<CardList> CardList { get; set; }
    }

    public class ReturnCardsFromUser
    {
        public List<CardList> CardList { get; set; }
    }

    public class ReturnStartFind
    {
        public int Caps { get; set; }
        public int Token { get; set; }
        public int Total { get; set; }
    }

    public class CardFromToken
    {
        public string CardName { get; set; }
        public string CardNo { get; set; }
        public int CardStatus { get; set; }
        public int CardType { get; set; }
        public int CreateTime { get; set; }
        public string UserID { get; set; }
    }

    public class ReturnSearchCardFromToken
    {
        public List<CardFromToken> Info { get; set; }

        /// <summary>
        /// Keeps only cards whose number differs from the UserID once both are trimmed and
        /// lower-cased. CardNo " AB12 " with UserID "ab12" is dropped, while CardNo "CD34" with
        /// UserID "1001" is kept. Info, each entry and both strings are dereferenced directly, so
        /// all must be non-null here.
        /// </summary>
        public List<CardFromToken> GetCardSerial()
        {
            return Info.Where(x => x.CardNo.ToLower().Trim() != x.UserID.ToLower().Trim()).ToList();
        }
        /// <summary>
        /// Applies the same comparison as GetCardSerial but stops at the first match. It returns
        /// false when Info is null or empty and skips null entries, though each remaining entry
        /// still needs a non-null CardNo and UserID.
        /// </summary>
        public bool HasCardSerial()
        {
            if (Info != null)
            {
                return Info.Any(x => x != null && x.CardNo.ToLower().Trim() != x.UserID.ToLower().Trim());
            }
            return false;
        }
    }

    public class ReturnSearchUserFromToken
    {
        public List<FacialUser> Info { get; set; }
    }

    public class FaceList
    {
        public string UserID { get; set; }
        public List<string> PhotoData { get; set; }
    }

    public class InsertMultiFace
    {
        public List<FaceList> FaceList { get; set; }
    }

    public class InsertMultiUser
    {
        public List<UserList> UserList { get; set; }

    }
    public class UserList
    {
        public string UserID { get; set; }
        public string UserName { get; set; }
        public int UserType { get; set; }
        public int UserStatus { get; set; }
        /// <summary>
        /// UseTime, Authority, Doors and TimeSections get these values when a caller leaves them
        /// unset. Each instance gets its own Doors and TimeSections lists, so changing one user's
        /// lists does not affect another's.
        /// </summary>
        public int UseTime { get; set; } = 200;
        public List<int> SpecialDaysSchedule { get; set; }
        public int Authority { get; set; } = 2;
        public List<int> Doors { get; set; } = new List<int>() { 0 };
        public List<int> TimeSections { get; set; } = new List<int>() { 255 };
        public string ValidFrom { get; set; }
        public string ValidTo { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// Unlike the other types, this one uses public fields. ReadID and Type are strings, while the
    /// card, door, status, method and time values, including the separate UTC and RealUTC, are
    /// integers.
    /// </summary>
    public class DataEventBioT
    {
        [DataMember()]
        public string CardNo;

        [DataMember()]
        public int CardStatus;

        [DataMember()]
        public int CardType;

        [DataMember()]
        public int Door;

        [DataMember()]
        public int ErrorCode;

        [DataMember()]
        public int EventGroupID;

        [DataMember()]
        public int Method;

        [DataMember()]

        public string ReadID;

        [DataMember()]
        public int Status;
        [DataMember()]
        public string Type;

        [DataMember()]
        public int UTC;

        [DataMember()]
        public int RealUTC;

        [DataMember()]
        public string UserID;

        [DataMember()]
        public int UserType;
    
    }
}
