/*
 * Holds the settings of one UDP download test and the results of each cycle it is run for. Parse
 * reads the settings from an XML node. During a run, AddData adds one point per streamed result
 * message to that cycle's UdpDownloadData, SetSuccess records the cycle's outcome and error text,
 * and AddSummary stores the cycle's value to grade and passes packet statistics to the throughput
 * form. Results sit in two lists, cycles and averages, both addressed by cycle index and filled by
 * appending, so they line up only when cycles are reported in order from zero. Grading compares a
 * cycle's stored value with Target.
 */
using System;
using System.Collections.Generic;
using Dundas.Charting.WinControl;
using System.Windows.Forms;
using System.Xml;
using Welsaro.Datum.Net.Connection;

namespace Datum
{
    class UdpDownloadTask : Task
    {
        private string name;
        private string type;
        private string server;
        private long packetSize;
        private int packetInterval;
        /// <summary>
        /// Used when the XML has no maxSegmentSize attribute. It is the divisor in
        /// CalculatePacketsPerIteration, so a zero makes that division throw.
        /// </summary>
        private long maxSegmentSize = 1000;
        private int repeats;
        private long target;
        /// <summary>
        /// One entry per cycle, expected at position cycleIndex. New entries are only ever
        /// appended.
        /// </summary>
        private List<UdpDownloadData> cycles = new List<UdpDownloadData>();
        /// <summary>
        /// Per-cycle value used for grading: the smaller of the summary's mean throughput and
        /// peak-to-average figures, with decimals dropped.
        /// </summary>
        private List<long> averages = new List<long>();
        /// <summary>
        /// Number of segments one packet is split into; it is derived from packetSize and
        /// maxSegmentSize and recomputed whenever either setter runs.
        /// </summary>
        private long packetsPerIteration;
        protected IPVersions ipVersion;

        public override string Name
        {
            get
            {
                return name;
            }
            set { name = value; }
        }

        public override string Type
        {
            get
            {
                return type;
            }
            set { type = value; }
        }

        public override string Server
        {
            get
            {
                return server;
            }
            set { server = value; }
        }

        /// <summary>
        /// The setter recomputes packetsPerIteration with the current maxSegmentSize.
        /// </summary>
        public long PacketSize
        {
            get
            {
                return packetSize;
            }
            set
            {
                packetSize = value;
                CalculatePacketsPerIteration();
            }
        }

        public int PacketInterval
        {
            get
            {
                return packetInterval;
            }
            set
            {
                packetInterval = value;
            }
        }

        /// <summary>
        /// Like PacketSize, the setter keeps packetsPerIteration in step.
        /// </summary>
        public long MaxSegmentSize
        {
            get
            {
                return maxSegmentSize;
            }
            set
            {
                maxSegmentSize = value;
                CalculatePacketsPerIteration();
            }
        }

        public int Repeats
        {
            get
            {
                return repeats;
            }
            set
            {
                repeats = value;
            }
        }

        public override long Target
        {
            get
            {
                return target;
            }
            set { target = value; }
        }

        public override IPVersions IPVersion
        {
            get { return ipVersion; }
            set { ipVersion = value; }
        }

        /// <summary>
        /// Rebuilt on each read from PacketInterval and PacketSize through UDPRate, so it always
        /// reflects the current settings.
        /// </summary>
        public string Rate
        {
            get
            {
                return GetRate();
            }
        }

        public override string UnitsName
        {
            get
            {
                return "kbps";
            }
        }

        public override List<long> SummaryData
        {
            get
            {
                return averages;
            }
        }

        /// <summary>
        /// This task only keeps whole-number summaries; reading this always throws, so callers must
        /// use SummaryData.
        /// </summary>
        public override List<double> SummaryDataDouble
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// There is no double-valued data for this task, so every value grades as a fail.
        /// </summary>
        public override PerformanceGrade GradePerformanceDouble(double value)
        {
            return PerformanceGrade.enFail;
        }
        #region Task Members

        /// <summary>
        /// Requires name, type, remotepath, packetSizeBytes, packetInterval, repeats and target;
        /// maxSegmentSize and ipVersion are optional. Any missing or non-numeric required value
        /// throws, the exception is logged, and false is returned, so TestSet leaves the task out.
        /// Fields assigned before the failure keep their new values.
        /// </summary>
        public override bool Parse(XmlNode node)
        {
            bool res = false;
            try
            {
                name = node.Attributes.GetNamedItem("name").Value;
                type = node.Attributes.GetNamedItem("type").Value;
                server = node.Attributes.GetNamedItem("remotepath").Value;

                parseIpVersion(ref node);

                // The fields are set directly, bypassing the property setters. That is why
                // packetsPerIteration is recomputed only once both size values are known.
                packetSize = Convert.ToInt64(node.Attributes.GetNamedItem("packetSizeBytes").Value);
                packetInterval = Convert.ToInt32(node.Attributes.GetNamedItem("packetInterval").Value);
                if (node.Attributes.GetNamedItem("maxSegmentSize") != null)
                {
                    maxSegmentSize = Convert.ToInt64(node.Attributes.GetNamedItem("maxSegmentSize").Value);
                }
                CalculatePacketsPerIteration();

                repeats = Convert.ToInt32(node.Attributes.GetNamedItem("repeats").Value);
                string strTarget = node.Attributes.GetNamedItem("target").Value;
                target = Convert.ToInt64(strTarget);
                res = true;
            }
            catch (Exception e)
            {
                Welsaro.Datum.Utils.DebugConsole.WriteLine(GetType(), Welsaro.Datum.Utils.LogLevel.Error, "Parse()-Exception: " + e);
            }

            return res;
        }

        /// <summary>
        /// Message fields used: 8 is the sequence number, 6 the elapsed seconds and 10 the
        /// throughput. Any conversion failure is logged and the point is dropped.
        /// </summary>
        public override void AddData(string[] strings, int cycleIndex, FormThroughput throughputForm)
        {
            try
            {
                UdpDownloadData data;

                if (cycles.Count > cycleIndex)
                {
                    data = cycles[cycleIndex];
                }
                else
                {
                    data = new UdpDownloadData();
                    data.idealSecs = new List<float>();
                    data.elapsedSecs = new List<float>();
                    data.sequenceNums = new List<int>();
                    data.throughputs = new List<float>();
                    data.jitters = new List<float>();
                    data.success = true;
                }

                int sequenceNum = Convert.ToInt32(strings[8]);
                // (sequenceNum - 1) / packetsPerIteration is integer division, so every packet's
                // segments share one ideal time slot. For example, with 2 segments per packet, an
                // interval of 20 and sequence 5, the result is (4 / 2) * 20 / 1000 = 0.04 s.
                // Sequences 5 and 6 both map there.
                float idealSec = (sequenceNum - 1) / packetsPerIteration * packetInterval / 1000.0f;
                data.idealSecs.Add(idealSec);
                data.elapsedSecs.Add(Convert.ToSingle(strings[6]));
                data.sequenceNums.Add(sequenceNum);
                data.throughputs.Add(Convert.ToSingle(strings[10]));

                // The new entry is appended, so it lands at cycleIndex only when cycleIndex equals
                // cycles.Count.
                if (cycles.Count <= cycleIndex)
                {
                    cycles.Add(data);
                }

                //Update graph every 10 messages parsed
                if ((data.elapsedSecs.Count % 10) == 0)
                {
                    // The count is per cycle, so the form first hears about a cycle at its tenth
                    // point. Points after the last multiple of ten are not pushed from here. A
                    // null form just skips the update.
                    if (throughputForm != null)
                    {
                        throughputForm.UpdateUdpDownload(data);
                    }
                }
            }
            catch (Exception e)
            {
                Welsaro.Datum.Utils.DebugConsole.WriteLine(GetType(), Welsaro.Datum.Utils.LogLevel.Error, "AddData()-Exception: " + e);
            }
        }

        /// <summary>
        /// Summary fields: 7 is packets expected, 8 received, 10 missing and 11 out of order.
        /// Fields 13 and 14 are read through StoreMeanThroughput, and 15 (throughput ratio) and 16
        /// (jitter) are passed on as text.
        /// </summary>
        public override void AddSummary(string[] strings, int cycleIndex, FormThroughput throughputForm)
        {
            try
            {
                StoreMeanThroughput(strings, cycleIndex);
                
                UdpDownloadSummary summary = new UdpDownloadSummary();

                float packetsExpected = Convert.ToSingle(strings[7]);
                
                string packetsReceived = strings[8];
                Single packetsReceivedF = Convert.ToSingle(strings[8]);
                // Percentages are truncated toward zero against the expected count. Any nonzero
                // count that rounds to 0% is shown as 1%. With 1000 expected, 4 received gives
                // 0.4, shown as 1%; 995 received gives 99.5, shown as 99%.
                int packetsReceivedPercent = (int)((packetsReceivedF / packetsExpected) * 100);
                if (packetsReceivedF > 0)
                    packetsReceivedPercent = packetsReceivedPercent > 0 ? packetsReceivedPercent : 1;

                string outOfOrder = strings[11];
                Single outOfOrderF = Convert.ToSingle(strings[11]);
                int outOfOrderPercent = (int)((outOfOrderF / packetsExpected) * 100);
                if (outOfOrderF > 0)
                    outOfOrderPercent = outOfOrderPercent > 0 ? outOfOrderPercent : 1;

                string missing = strings[10];
                Single missingF = Convert.ToSingle(strings[10]);
                int missingPercent = (int)((missingF / packetsExpected) * 100);
                if (missingF > 0)
                    missingPercent = missingPercent > 0 ? missingPercent : 1;

                summary.packetsReceived = packetsReceived + " (" + packetsReceivedPercent.ToString() + "%)";
                summary.packetsOutOfOrder = outOfOrder + " (" + outOfOrderPercent.ToString() + "%)";
                summary.packetsMissing = missing + " (" + missingPercent.ToString() + "%)";
                summary.throughputRatio = strings[15];
                summary.jitter = strings[16];

                if (throughputForm != null)
                {
                    throughputForm.UpdateUdpDownloadSummary(summary);
                }

                // When no data point has arrived yet, a synthetic all-"0" row is fed through
                // AddData. It takes its elapsed time from summary field 7 and its throughput from
                // the first stored average, so the cycle gets one entry in cycles.
                if (cycles.Count == 0)
                {
                    string[] tempStrings = new string[13];
                    for (int j = 0; j < 13; j++)
                        tempStrings[j] = "0";

                    tempStrings[6] = strings[7];
                    tempStrings[10] = averages[0].ToString();
                    AddData(tempStrings, cycleIndex, throughputForm);
                }
            }
            catch (Exception e)
            {
                Welsaro.Datum.Utils.DebugConsole.WriteLine(GetType(), Welsaro.Datum.Utils.LogLevel.Error, "AddSummary()-Exception: " + e);
            }
        }

        /// <summary>
        /// Values equal to the target pass: with Target 500, a value of 500 is enPass and 499 is
        /// enFail.
        /// </summary>
        public override PerformanceGrade GradePerformance(long value)
        {
            PerformanceGrade grade;
            
            if (value >= target)
                grade = PerformanceGrade.enPass;
            else
                grade = PerformanceGrade.enFail;

            return grade;
        }

        /// <summary>
        /// No bounds check here; an index past the last cycle throws from the list indexer.
        /// </summary>
        public UdpDownloadData GetDataForCycle(int cycleIndex)
        {
            return cycles[cycleIndex];
        }

        /// <summary>
        /// Activator.CreateInstance builds the runtime type, so a subclass clones into itself,
        /// provided it has a parameterless constructor. Only settings are copied. Setting
        /// PacketSize and then MaxSegmentSize recomputes packetsPerIteration twice, and the second
        /// pass uses both copied values. Cycles and averages start empty.
        /// </summary>
        public override Task Clone()
        {
            UdpDownloadTask copy = (UdpDownloadTask)Activator.CreateInstance(GetType());
            copy.Name = name;
            copy.Type = type;
            copy.Server = server;
            copy.PacketSize = packetSize;
            copy.PacketInterval = packetInterval;
            copy.MaxSegmentSize = maxSegmentSize;
            copy.Repeats = repeats;
            copy.Target = target;
            copy.IPVersion = ipVersion;
            return copy;
        }

        /// <summary>
        /// Clearing averages as well means GradePerformanceForCycle returns enFail for every cycle
        /// until new summaries arrive.
        /// </summary>
        public override void ClearData()
        {
            try
            {
                foreach (UdpDownloadData data in cycles)
                {
                    data.idealSecs.Clear();
                    data.elapsedSecs.Clear();
                    data.sequenceNums.Clear();
                    data.throughputs.Clear();
                    data.jitters.Clear();
                }
                cycles.Clear();
                averages.Clear();
            }
            catch (Exception e)
            {
                Welsaro.Datum.Utils.DebugConsole.WriteLine(GetType(), Welsaro.Datum.Utils.LogLevel.Error, "ClearData()-Exception: " + e);
            }
        }

        /// <summary>
        /// If the cycle already exists, its entry is removed and re-added at the end with the new
        /// outcome. It keeps its index only when it was the last cycle. If the cycle is new, a
        /// fresh entry is appended.
        /// </summary>
        public override void SetSuccess(string[] strings, int cycleIndex)
        {
            try
            {
                string errMsg;
                bool success = RetrieveSuccess(strings, out errMsg, cycleIndex);
                UdpDownloadData data;

                if (cycles.Count > cycleIndex)
                {
                    data = cycles[cycleIndex];
                    cycles.RemoveAt(cycleIndex);
                }
                else
                {
                    data = new UdpDownloadData();
                    data.idealSecs = new List<float>();
                    data.elapsedSecs = new List<float>();
                    data.sequenceNums = new List<int>();
                    data.throughputs = new List<float>();
                    data.jitters = new List<float>();

                    // A placeholder 0 keeps averages in step with cycles, so StoreMeanThroughput
                    // can later replace it.
                    if (cycleIndex >= averages.Count)
                    {
                        averages.Add(0);
                    }
                }
                data.success = success;
                data.errorMessage = errMsg;
                cycles.Add(data);
            }
            catch (Exception e)
            {
                Welsaro.Datum.Utils.DebugConsole.WriteLine(GetType(), Welsaro.Datum.Utils.LogLevel.Error, "SetSuccess()-Exception: " + e);
            }
        }

        /// <summary>
        /// An index with no entry throws inside the try; the error is logged and the cycle reports
        /// failure.
        /// </summary>
        public override bool GetSuccess(int cycleIndex)
        {
            bool success = false;
            try
            {
                success = cycles[cycleIndex].success;
            }
            catch (Exception e)
            {
                Welsaro.Datum.Utils.DebugConsole.WriteLine(GetType(), Welsaro.Datum.Utils.LogLevel.Error, "GetSuccess()-Exception: " + e);
            }
            return success;
        }

        #endregion

        /// <summary>
        /// Rounds up so a partial segment counts as one. For 2500 bytes with a segment size of
        /// 1000, 2500 / 1000 = 2 with remainder 500, giving 3; 2000 bytes gives exactly 2.
        /// </summary>
        private void CalculatePacketsPerIteration()
        {
            packetsPerIteration = packetSize / maxSegmentSize;
            if ((packetSize % maxSegmentSize) != 0)
                packetsPerIteration++;
        }

        private void StoreMeanThroughput(string[] strings, int cycleIndex)
        {
            try
            {
                // Decimals are cut off as text before conversion. For example, "812.7" and "905.2"
                // become 812 and 905, and 812 is stored as the smaller.
                string meanThroughput = strings[13];
                string peakToAverage = strings[14];

                //drop decimal points
                int pos = meanThroughput.IndexOf('.');
                if (pos != -1)
                    meanThroughput = meanThroughput.Substring(0, pos);
                int pos1 = peakToAverage.IndexOf('.');
                if (pos1 != -1)
                    peakToAverage = peakToAverage.Substring(0, pos1);

                //convert to numbers
                long meanThroughputNum = Convert.ToInt64(meanThroughput);
                long peakToAverageNum = Convert.ToInt64(peakToAverage);

                //make sure we store the smallest value
                if (meanThroughputNum > peakToAverageNum)
                    meanThroughputNum = peakToAverageNum;

                //store
                if (averages.Count > cycleIndex)
                {
                    // An existing value is removed and the new one appended at the end. It lands
                    // back at cycleIndex only when that was the last entry.
                    averages.RemoveAt(cycleIndex);
                }
                averages.Add(meanThroughputNum);
            }
            catch (Exception e)
            {
                Welsaro.Datum.Utils.DebugConsole.WriteLine(GetType(), Welsaro.Datum.Utils.LogLevel.Error, "StoreMeanThroughput()-Exception: " + e);
                // On any failure a 0 is appended, so the cycle still has an entry and grades as a
                // fail unless the target is 0 or less.
                averages.Add(0);
            }
        }

        private string GetRate()
        {
            UDPRate rate = new UDPRate(this.packetInterval, this.packetSize);
            return rate.ToString();
        }

        /// <summary>
        /// Elapsed seconds form the x series and throughputs the y series. For an unknown cycle the
        /// method returns and leaves the series untouched.
        /// </summary>
        public override void GetChartSeriesForCycle(Chart chart, int chartAreaIndex, int cycleIndex, ref Series series)
        {
            if (cycleIndex >= cycles.Count)
                return;

            UdpDownloadData currentData = cycles[cycleIndex];

            float[] xSeries = currentData.elapsedSecs.ToArray();
            float[] ySeries = currentData.throughputs.ToArray();

            Welsaro.Datum.Utils.UnitUtil.adjustChartForRate(chart, chartAreaIndex, this.UnitsName, xSeries, ySeries, series);
        }

        /// <summary>
        /// At least two points are needed in both lists, so a cycle that only has the synthetic
        /// summary point reports no chart data.
        /// </summary>
        public override bool HasChartData(int cycleIndex)
        {
            if (cycleIndex >= cycles.Count)
                return false;

            UdpDownloadData currentData = cycles[cycleIndex];
            if (currentData.elapsedSecs.Count > 1 &&
                currentData.throughputs.Count > 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns an empty string for a cycle with no entry. Otherwise it returns whatever
        /// SetSuccess stored.
        /// </summary>
        public override string GetErrorMessage(int cycleIndex)
        {
            if (cycleIndex >= cycles.Count)
                return string.Empty;

            return cycles[cycleIndex].errorMessage;
        }

        /// <summary>
        /// A cycle with no stored value fails; otherwise the stored value is graded against Target.
        /// </summary>
        public override PerformanceGrade GradePerformanceForCycle(int cycleIndex)
        {
            if (cycleIndex >= averages.Count)
                return PerformanceGrade.enFail;

            long average = averages[cycleIndex];
            return GradePerformance(average);
        }
    }
}
