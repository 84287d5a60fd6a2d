/*
 * Holds an array of Card records, null until it is assigned.
 */
namespace MiveMex.Model.ControlId
{
    public class ResponseCard
    {
        public Card[] cards { get; set; }

        public ResponseCard() { }
    }
}
