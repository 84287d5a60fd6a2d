/*
 * Holds an array of TimeSpans records, null until it is assigned.
 */
namespace MiveMex.Model.ControlId
{
    public class ResponseTimeSpans
    {
        public TimeSpans[] time_spans { get; set; }

        public ResponseTimeSpans() { }
    }
}
