/*
 * Carries one record as string-only auto-properties with no behavior; flag-like and date-like
 * members such as IsValid, ValidDateStart and ValidDateEnd are strings too, so no range or format
 * is enforced and callers must parse them.
 */
namespace MiveMexLibrary.Model

{
    public class DispositivoIntelbrasFacial

    {

        public string CardName

        {

            get;set;

        }

        public string CardNo

        {

            get; set;

        }

        public string CardStatus

        {

            get;set;

        }

        public string CardType

        {

            get; set;

        }

        public string CitizenIDNo

        {

            get; set;

        }

        public string DynamicCheckCode

        {

            get; set;

        }

        public string FirstEnter

        {

            get; set;

        }

        public string Handicap

        {

            get; set;

        }

        /// <summary>
        /// A string rather than a bool, so any text is accepted as-is, not just a true/false pair.
        /// </summary>
        public string IsValid

        {

            get;set;

        }

        public string Password

        {

            get;set;

        }

        public string RecNo

        {

            get; set;

        }

        public string RepeatEnterRouteTimeout

        {

            get; set;

        }

        public string UseTime

        {

            get;set;

        }

        public string UserID

        {

            get;set;

        }

        public string UserType

        {

            get;set;

        }

        public string VTOPosition

        {

            get; set;

        }

        /// <summary>
        /// Nothing checks this against ValidDateStart; both are free text and may be in any order.
        /// </summary>
        public string ValidDateEnd

        {

            get; set;

        }

        public string ValidDateStart

        {

            get; set;

        }

        /// <summary>
        /// A plain string like the rest; whatever encoding its content uses is left to the code
        /// that fills it.
        /// </summary>
        public string Picture

        {

            get; set;

        }

    }



}
