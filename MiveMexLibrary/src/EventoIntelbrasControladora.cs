/*
 * Holds one event record whose members, date included, are all strings, so nothing is parsed or
 * validated on assignment.
 */
namespace MiveMexLibrary.Model

{
    public class EventoIntelbrasControladora

    {

        /// <summary>
        /// Text, not DateTime; callers must parse it and handle unreadable values themselves.
        /// </summary>
        public string date

        {

            get;set;

        }

        public string employee

        {

            get;set;

        }

        public string card

        {

            get; set;

        }

        public string doorNumber

        {

            get; set;

        }

        public string eventType

        {

            get;set;

        }

        public string entryStatus

        {

            get; set;

        }

        public string verificationMode

        {

            get; set;

        }

    }

}
