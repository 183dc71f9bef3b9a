/*
 * Records per-cycle samples and means for the task types that measure one value per sample, grades
 * each cycle against Target, and charts it. A data message appends an (elapsed seconds, value)
 * pair to the cycle's UdpDownloadData, which GetOrAddCycle creates on first use. A summary message
 * stores the cycle's mean in averages, and SetSuccess records the cycle's outcome. A cycle passes
 * only when it is marked successful and its mean meets Target in the direction LowerIsBetter
 * selects. The concrete types choose only kbps rate grading or ms time grading.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Dundas.Charting.WinControl;
using Welsaro.Datum.Net.Connection;
using Welsaro.Datum.Utils;

namespace Datum
{
    /// <summary>
    /// The task types that measure one value per sample (a rate, or a time): they read name, type,
    /// remotepath, target and ipVersion, and record, grade and chart their cycles as
    /// UdpDownloadTask does. Field 6 of a data message is the elapsed seconds and field 10 the
    /// value; field 13 of a summary is the cycle's mean.
    /// </summary>
    abstract class MeasurementTask : Task
    {
        /// <summary>
        /// Indexed by cycle. AddData or SetSuccess creates the entry for the cycle they name.
        /// </summary>
        private List<UdpDownloadData> cycles = new List<UdpDownloadData>();
        /// <summary>
        /// Cycle means from summary messages, indexed by cycle; also returned as SummaryData.
        /// </summary>
        private List<long> averages = new List<long>();

        public override string Name { get; set; }
        public override string Type { get; set; }
        public override string Server { get; set; }
        public override long Target { get; set; }
        public override IPVersions IPVersion { get; set; }

        /// <summary>
        /// True where a smaller value is better (a time); a rate passes at or above its target.
        /// </summary>
        protected virtual bool LowerIsBetter
        {
            get { return false; }
        }

        public override List<long> SummaryData
        {
            get { return averages; }
        }

        public override List<double> SummaryDataDouble
        {
            get { throw new NotSupportedException(); }
        }

        public override bool Parse(XmlNode node)
        {
            try
            {
                Name = node.Attributes.GetNamedItem("name").Value;
                Type = node.Attributes.GetNamedItem("type").Value;
                Server = node.Attributes.GetNamedItem("remotepath").Value;
                parseIpVersion(ref node);
                // A missing attribute makes GetNamedItem return null, and reading its Value
                // throws. That, or a target that is not an integer, is caught and returns false,
                // with any earlier properties already set.
                Target = Convert.ToInt64(node.Attributes.GetNamedItem("target").Value);
                return true;
            }
            catch (Exception e)
            {
                DebugConsole.WriteLine(GetType(), LogLevel.Error, "Parse()-Exception: " + e);
                return false;
            }
        }

        private UdpDownloadData GetOrAddCycle(int cycleIndex)
        {
            // Only ever appends one entry, so a skipped index is not honoured. For example, with 2
            // cycles recorded, index 5 creates entry 2. Cycles must therefore be reported in
            // order.
            if (cycles.Count > cycleIndex)
                return cycles[cycleIndex];

            UdpDownloadData data = new UdpDownloadData();
            data.elapsedSecs = new List<float>();
            data.throughputs = new List<float>();
            // A new cycle counts as successful until SetSuccess says otherwise.
            data.success = true;
            cycles.Add(data);
            return data;
        }

        public override void AddData(string[] strings, int cycleIndex, FormThroughput throughputForm)
        {
            try
            {
                // Both fields are converted before the cycle is fetched. A short array or an
                // unparsable number is logged, and the sample is dropped without creating a cycle
                // or touching either list.
                float elapsedSec = Convert.ToSingle(strings[6]);
                float value = Convert.ToSingle(strings[10]);
                UdpDownloadData data = GetOrAddCycle(cycleIndex);
                data.elapsedSecs.Add(elapsedSec);
                data.throughputs.Add(value);
            }
            catch (Exception e)
            {
                DebugConsole.WriteLine(GetType(), LogLevel.Error, "AddData()-Exception: " + e);
            }
        }

        public override void AddSummary(string[] strings, int cycleIndex, FormThroughput throughputForm)
        {
            long mean = 0;
            try
            {
                // The cast truncates toward zero, so 1234.9 is stored as 1234. On a parse failure
                // the mean stays 0 and is still stored.
                mean = (long)Convert.ToDouble(strings[13]);
            }
            catch (Exception e)
            {
                DebugConsole.WriteLine(GetType(), LogLevel.Error, "AddSummary()-Exception: " + e);
            }
            // As in GetOrAddCycle, an index past the end appends rather than landing at that
            // index.
            if (averages.Count > cycleIndex)
                averages[cycleIndex] = mean;
            else
                averages.Add(mean);
        }

        public override PerformanceGrade GradePerformance(long value)
        {
            // The target itself passes either way: a rate of 500 against a target of 500 passes,
            // and so does a time of 500 ms.
            bool pass = LowerIsBetter ? value <= Target : value >= Target;
            return pass ? PerformanceGrade.enPass : PerformanceGrade.enFail;
        }

        public override PerformanceGrade GradePerformanceDouble(double value)
        {
            return PerformanceGrade.enFail;
        }

        public override PerformanceGrade GradePerformanceForCycle(int cycleIndex)
        {
            // A cycle with no summary, no recorded entry or a failure flag fails before its mean
            // is read.
            if (cycleIndex >= averages.Count || !GetSuccess(cycleIndex))
                return PerformanceGrade.enFail;

            return GradePerformance(averages[cycleIndex]);
        }

        public override void ClearData()
        {
            cycles.Clear();
            averages.Clear();
        }

        public override Task Clone()
        {
            // Creates the object's own concrete type through its parameterless constructor.
            // Recorded cycles and means are not copied, so the clone starts empty.
            MeasurementTask copy = (MeasurementTask)Activator.CreateInstance(GetType());
            copy.Name = Name;
            copy.Type = Type;
            copy.Server = Server;
            copy.Target = Target;
            copy.IPVersion = IPVersion;
            return copy;
        }

        public override void SetSuccess(string[] strings, int cycleIndex)
        {
            string errMsg;
            bool success = RetrieveSuccess(strings, out errMsg, cycleIndex);
            // Creates the cycle entry when no sample came first, so a cycle that failed without
            // data is still recorded.
            UdpDownloadData data = GetOrAddCycle(cycleIndex);
            data.success = success;
            data.errorMessage = errMsg;
        }

        public override bool GetSuccess(int cycleIndex)
        {
            return cycleIndex < cycles.Count && cycles[cycleIndex].success;
        }

        public override void GetChartSeriesForCycle(Chart chart, int chartAreaIndex, int cycleIndex, ref Series series)
        {
            // Leaves the series untouched when the cycle has no entry.
            if (cycleIndex >= cycles.Count)
                return;

            UnitUtil.adjustChartForRate(chart, chartAreaIndex, UnitsName, cycles[cycleIndex].elapsedSecs.ToArray(), cycles[cycleIndex].throughputs.ToArray(), series);
        }

        public override bool HasChartData(int cycleIndex)
        {
            // Requires at least two samples, the fewest that draw a line.
            return cycleIndex < cycles.Count && cycles[cycleIndex].elapsedSecs.Count > 1;
        }

        public override string GetErrorMessage(int cycleIndex)
        {
            return cycleIndex < cycles.Count ? cycles[cycleIndex].errorMessage : string.Empty;
        }
    }

    /// <summary>
    /// A rate in kbps, passing at or above its target.
    /// </summary>
    abstract class RateTask : MeasurementTask
    {
        public override string UnitsName
        {
            get { return "kbps"; }
        }
    }

    /// <summary>
    /// A time in ms, passing at or below its target.
    /// </summary>
    abstract class TimeTask : MeasurementTask
    {
        public override string UnitsName
        {
            get { return "ms"; }
        }

        protected override bool LowerIsBetter
        {
            get { return true; }
        }
    }

    class PingTask : TimeTask
    {
    }

    class WebBrowserTask : TimeTask
    {
    }

    class WaitTask : TimeTask
    {
    }

    class FtpDownloadTask : RateTask
    {
    }

    class FtpUploadTask : RateTask
    {
    }

    class HttpDownloadTask : RateTask
    {
    }

    class HttpUploadTask : RateTask
    {
    }

    class HttpTask : RateTask
    {
    }

    class SimultaneousFtpUploadDownloadTask : RateTask
    {
    }

    class SimultaneousHTTPDownloadTask : RateTask
    {
    }

    class BandwidthSimultaneousHTTPTask : RateTask
    {
    }

    class BandwidthDownlinkFTPTask : RateTask
    {
    }

    class BandwidthUplinkFTPTask : RateTask
    {
    }
}

namespace Datum.Classes
{
    class BandwidthDownlinkHTTPTask : RateTask
    {
    }

    class BandwidthUploadHTTPTask : RateTask
    {
    }
}
