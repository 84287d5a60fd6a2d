/*
 * Receives a user listing: UserGetRoot wraps retcode, action and message around UserGetData, which
 * pairs a num count with UserGetItem records.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Integrador.Controller.Intelbras
{
    public class UserGetData
    {
        public int num { get; set; }
        public List<UserGetItem> item { get; set; }
    }

    public class UserGetItem
    {
        /// <summary>
        /// Unlike Item, FaceStatus, Frequency, ID and Validity are typed int here, so the JSON must
        /// carry numbers or numeric strings that Newtonsoft can convert.
        /// </summary>
        public int FaceStatus { get; set; }
        public int Frequency { get; set; }
        public int ID { get; set; }
        public int Validity { get; set; }
        public string CardCode { get; set; }
        public string FaceID { get; set; }
        public string FaceUrl { get; set; }
        public string LiftFloorNum { get; set; }
        public string Name { get; set; }
        public string PrivatePIN { get; set; }
        public string ScheduleRelay { get; set; }
        public string UserID { get; set; }
        public string WebRelay { get; set; }
    }

    public class UserGetRoot
    {
        public int retcode { get; set; }
        public string action { get; set; }
        public string message { get; set; }
        public UserGetData data { get; set; }
    }
    
    
}
