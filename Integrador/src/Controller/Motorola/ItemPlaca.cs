/*
 * Plain holder for one plate record: key, plate number, validity window and owner contact details,
 * all kept as unparsed strings.
 */
namespace Integrador.Controller.Motorola
{
    public class ItemPlaca
    {
        public string keyId { get; set; }
        public string carPlateNumber { get; set; }
        public string beginTime { get; set; }
        public string endTime { get; set; }
        public string carOwner { get; set; }
        public string cardNum { get; set; }
        public string telephone { get; set; }
    }
}
