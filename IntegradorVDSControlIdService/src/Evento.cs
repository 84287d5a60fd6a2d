/*
 * Plain mutable event record. eventAddr, eventCode and inOutStatus are nullable, so absent values
 * stay null instead of reading as 0.
 */
using System;

namespace IntegradorVDSControlIdService
{
    public class Evento
    {
        public DateTime time { get; set; }
        public string pin { get; set; }
        public string cardNo { get; set; }
        public string sideCode { get; set; }
        public string linkID { get; set; }
        public int? eventAddr { get; set; }
        public int? eventCode { get; set; }
        public int? inOutStatus { get; set; }
        public string verifyTye { get; set; }
        public string index { get; set; }
        public string alarmType { get; set; }

        public Evento() { }

    }
}
