/*
 * Request event data that carries the path to a collector.
 */
namespace BelbeVia
{
    public class CollectorInstructionsRequestEventArgs : RequestorEventArgs
    {
        public string PathToCollector { get; set; }
    }
}
