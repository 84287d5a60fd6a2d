/*
 * Holds an array of Device records, null until it is assigned.
 */
namespace MiveMex.Model.ControlId
{
    public class ResponseDevice
    {
        public Device[] devices { get; set; }

        public ResponseDevice() { }
    }
}
