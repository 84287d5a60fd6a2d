/*
 * Holds access events as plain data in two forms. EventsLog keeps every field, including times,
 * doors and codes, as a string. Evento stores the door, liveness, feature, method and similarity
 * values as integers. Neither class has behavior, so any parsing or conversion happens in the code
 * that fills or reads them.
 */
using Integrador.Controller;
using System;

namespace Integrador.Controller
{
    public class EventsLog
    {
        /// <summary>
        /// Because all members are strings, numeric values such as RecNo or ErrorCode stay unparsed
        /// here.
        /// </summary>
        public string AttendanceState { get; set; }
        public string CardName { get; set; }
        public string CardNo { get; set; }
        public string CardType { get; set; }
        public string CreateTime { get; set; }
        public string Door { get; set; }
        public string ErrorCode { get; set; }
        public string Mask { get; set; }
        public string Method { get; set; }
        public string Notes { get; set; }
        public string Password { get; set; }
        public string ReaderID { get; set; }
        public string RecNo { get; set; }
        public string RemainingTimes { get; set; }
        public string ReservedInt { get; set; }
        public string ReservedString { get; set; }
        public string RoomNumber { get; set; }
        public string Status { get; set; }
        public string Type { get; set; }
        public string URL { get; set; }
        public string UserID { get; set; }
        public string UserType { get; set; }

    }
    public class Evento
    {
        public int Alive { get; set; }
        public int Door { get; set; }
        public int FeatureId { get; set; }
        public int OpenDoorMethod { get; set; }
        public int Similarity { get; set; }
        public string SnapPath { get; set; }
        public string UserID { get; set; }

        public int readID { get; set; }


    }


}
