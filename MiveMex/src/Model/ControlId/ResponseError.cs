/*
 * Error record pairing a message string with an int code.
 */
namespace MiveMex.Model.ControlId
{
    public class ResponseError
    {
        public string error { get; set; }
        public int code { get; set; }
        public ResponseError() { }
    }
}
