/*
 * Holds an array of Template records, null until it is assigned.
 */
namespace MiveMex.Model.ControlId
{
    public class ResponseTemplate
    {
        public Template[] templates { get; set; }

        public ResponseTemplate() { }
    }
}
