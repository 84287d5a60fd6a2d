/*
 * Result record carrying an array of ids and an int count of changes.
 */
namespace MiveMex.Model.ControlId
{
    public class Response
    {
        public long[] ids { get; set; }
        public int changes { get; set; }

        public Response() { }
    }
}
