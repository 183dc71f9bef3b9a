using System;
using System.Collections.Generic;
using System.Linq;

namespace Welsaro.Datum.Components.AdaptiveUDP
{
    /// <summary>
    /// A class used to keep track of data transfer records (byte/time)
    /// </summary>
    public class DataTransferRecord
    {
        public double _elapsedTime;
        public int _byteCount;

        public DataTransferRecord(double elapsedTime, int nBytes)
        {
            _elapsedTime = elapsedTime;
            _byteCount = nBytes;
        }
    }

    /// <summary>
    /// A simple class to help with calculating current and mean link throughput
    /// </summary>
    public class DataTransferStatistics
    {
        private double _elapsedTime;                                 // how long in seconds have we been running
        private int _totalBytes;                                     // how many bytes have been received
        /// <summary>
        /// Newest records are at the head. SumBytesInWindow depends on this descending order to
        /// stop early.
        /// </summary>
        private LinkedList<DataTransferRecord> _transferHistory = new LinkedList<DataTransferRecord>();    // list of DataTransferRecordss
        private double _maxHistorySeconds = 3600;

        /// <summary>
        /// constructor
        /// </summary>
        public DataTransferStatistics()
        {
            ;// nothing here
        }

        /// <summary>
        /// constructor
        /// </summary>
        ///<param name="maxHistorySeconds">the length of time in seconds to keep in history</param>
        public DataTransferStatistics(double maxHistorySeconds)
        {
            _maxHistorySeconds = maxHistorySeconds;
        }

        /// <summary>
        /// Get the elapsed time
        /// </summary>
        public double ElapsedTime
        {
            get { return _elapsedTime; }
        }

        /// <summary>
        /// Get the total number of Bytes
        /// </summary>
        public int TotalBytes
        {
            get { return _totalBytes; }
        }

        /// <summary>
        /// Add a receive record to the history
        /// </summary>
        /// <param name="elapsedTime">the elapsed time in seconds</param>
        /// <param name="nBytes">the records length in bytes</param>
        public void AddRecord(double elapsedTime, int nBytes)
        {
            lock (this)
            {                
                // Callers must add records in non-decreasing elapsedTime. An out-of-order record
                // breaks the descending order the window sum relies on.
                _transferHistory.AddFirst(new DataTransferRecord(elapsedTime, nBytes));
                
                _totalBytes = TotalBytes + nBytes;
                // ElapsedTime is the largest time seen, not the time of the latest call.
                _elapsedTime = Math.Max(ElapsedTime, elapsedTime);

                // purge old entries
                while (_transferHistory.First.Value._elapsedTime - _transferHistory.Last.Value._elapsedTime > _maxHistorySeconds)
                {
                    _transferHistory.RemoveLast();
                }
            }
        }

        /// <summary>
        /// Determine the total byte count in a time interval
        /// </summary>
        /// <param name="start">the start time</param>
        /// <param name="end">the end time</param>
        /// <returns>the total byte count</returns>
        private int SumBytesInWindow(double start, double end)
        {
            int sum = 0;
            foreach (DataTransferRecord item in _transferHistory)
            {
                // history is ordered by descending time
                if (item._elapsedTime < start)
                    break;
                // The window includes both ends: start <= time <= end.
                if (item._elapsedTime <= end)
                {
                    sum += item._byteCount;
                }

            }
            return sum;            
        }

        /// <summary>
        /// Get the throughput in kbps of the most recent data                
        /// </summary>
        /// <param name="timeInterval">the duration of the interval</param>
        /// <returns>current throughput in kbps</returns>
        public double CurrentThroughput_kbps(double timeInterval)
        {
            lock (this)
            {
                // While less time has elapsed than the interval, the window is [0, timeInterval]
                // and the result is still divided by the full interval. For example, 12500 bytes
                // within 0.4 s with interval 1 gives 100 kbps.
                if (timeInterval > ElapsedTime)
                {
                    return  Throughput_kbps(timeInterval, timeInterval);
                }
                else
                {
                    return Throughput_kbps(timeInterval, ElapsedTime);
                }
            }
        }

        /// <summary>
        /// Get the throughput in kbps of the most recent data                
        /// </summary>
        /// <param name="timeInterval">the duration of the interval</param>
        /// <param name="elapsedTime">the end of the time interval</param>
        /// <returns>the throughput in kbps</returns>
        public double Throughput_kbps(double timeInterval, double elapsedTime)
        {
            lock (this)
            {                
                // Only retained history is summed. A window longer than maxHistorySeconds counts
                // no purged bytes but still divides by its full length.
                return Kbps(SumBytesInWindow(elapsedTime - timeInterval, elapsedTime), timeInterval);
            }
        }

        /// <summary>
        /// Get the mean throughput in kbps
        /// </summary>
        /// <returns>the mean throughput in kbps</returns>
        public double MeanThroughput_kbps()
        {
            lock (this)
            {
                // This covers every byte ever added, including purged records, over the largest
                // elapsed time.
                return Kbps(_totalBytes, _elapsedTime);
            }

        }

        /// <summary>
        /// Convert nBytes and time to kbps
        /// </summary>
        /// <param name="nBytes">number of bytes</param>
        /// <param name="time">the interval in seconds</param>
        /// <returns>the throughput in Kbps</returns>
        private double Kbps(int nBytes, double time)
        {
            // check for divide by zero
            if (time == 0)
                return 0;

            // kbps = bytes × 8 / 1000 / seconds = bytes / (125 × seconds). For example, 12500
            // bytes in 1 s gives 100.
            return (nBytes / (time * 125));
        }
        
    }
}
