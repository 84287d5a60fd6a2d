/*
 * Carries one record as string auto-properties only; even the time, identifier and number fields
 * stay strings, so nothing is parsed or format-checked when values are set.
 */
namespace MiveMexLibrary.Model

{
    public class DispositivoIntelbrasCamera

    {

        public string BeginTime { get; set; }



        public string CancelTime { get; set; }



        public string CardID { get; set; }



        public string CreateTime { get; set; }

        public string DepartMent { get; set; }

        

        public string MasterOfCar { get; set; }



        public string PlateColor { get; set; }



        public string PlateNumber { get; set; }



        public string PlateType { get; set; }



        /// <summary>
        /// Kept as text like every other member, so any numeric use must be parsed by the caller.
        /// </summary>
        public string RecNo { get; set; }



        public string TelephoneNumber { get; set; }



        public string VehicleColor { get; set; }



        public string VehicleType { get; set; }



    }

}
