using System.Collections.Generic;

namespace Datum
{
    /// <summary>
    /// One cycle of a task: a sample per parsed message, and the cycle's outcome.
    /// </summary>
    public class UdpDownloadData
    {
        public List<float> idealSecs;
        public List<float> elapsedSecs;
        public List<int> sequenceNums;
        public List<float> throughputs;
        public List<float> jitters;
        public bool success;
        public string errorMessage;
    }

    /// <summary>
    /// A UDP download cycle's summary as shown on the throughput form.
    /// </summary>
    public class UdpDownloadSummary
    {
        public string packetsReceived;
        public string packetsOutOfOrder;
        public string packetsMissing;
        public string throughputRatio;
        public string jitter;
    }
}
