/*
 * Defines what every test task exposes: settings read from an XML node, per-cycle results passed
 * in as split message fields, grading of a value against Target, and chart data and error text
 * looked up by cycle index. Subclasses share two helpers. One decodes a cycle's success flag from
 * a summary message. The other reads the optional IP version attribute, falling back to IPv4.
 */
using System;
using Dundas.Charting.WinControl;
using System.Collections.Generic;
using System.Xml;
using Welsaro.Datum.Net.Connection;
using Welsaro.Datum.Utils;

namespace Datum
{
	public abstract class Task
	{
		public const string DynamicIP = "0.0.0.0";

		public abstract string Name { get; set; }
		public abstract string Type { get; set; }
		public abstract string Server { get; set; }
		public int taskId { get; set; }
		public abstract string UnitsName { get; }
        public abstract long Target { get; set; }
        public abstract List<long> SummaryData { get; }
        public abstract List<double> SummaryDataDouble { get; }
        /// <summary>
        /// The base returns false, and TestSet.ParseFile drops any task whose Parse returns false,
        /// so a subclass must override this to be loaded at all.
        /// </summary>
        public virtual bool Parse(XmlNode node) { return false; }
        public abstract void AddData(string[] strings, int cycleIndex, FormThroughput throughputForm);
        public abstract void AddSummary(string[] strings, int cycleIndex, FormThroughput throughputForm);
        public abstract PerformanceGrade GradePerformance(long value);
        public abstract PerformanceGrade GradePerformanceDouble(double value);
        public abstract PerformanceGrade GradePerformanceForCycle(int cycleIndex);
        public virtual void ClearData() { }
        public abstract Task Clone();
        public abstract void SetSuccess(string[] strings, int cycleIndex);
        public abstract bool GetSuccess(int cycleIndex);
        public abstract void GetChartSeriesForCycle(Chart chart, int chartAreaIndex, int cycleIndex, ref Series series);
        public abstract bool HasChartData(int cycleIndex);
        public abstract string GetErrorMessage(int cycleIndex);
        public abstract IPVersions IPVersion { get; set; }

        /// <summary>
        /// A nonzero value in field 7 marks the cycle as failed and field 8 becomes the error text;
        /// a zero there means success with an empty message. A message too short to reach field 7,
        /// or a non-numeric field 7, throws into the catch and yields the fixed decoding error. A
        /// failure with no field 8 also lands in the catch and yields that same error.
        /// </summary>
        protected virtual bool RetrieveSuccess(string[] strings, out string errMsg, int cycleIndex)
		{
			errMsg = string.Empty;

			try
			{
				//strings[7] is summaryKind
				if (0 != Convert.ToInt32(strings[7]))
				{
					errMsg = strings[8];
					return false;
				}
				return true;
			}
			catch (Exception e)
			{
				DebugConsole.WriteLine(GetType(), LogLevel.Error, "RetrieveSuccess()-Exception: " + e);
				errMsg = "Error decoding messages";
				return false;
			}
		}

        /// <summary>
        /// The attribute is matched case-insensitively against the IPVersions names. If it is
        /// missing, GetNamedItem returns null and the dereference throws; an unknown name makes
        /// Enum.Parse throw. Either way the catch sets IPv4. The node is passed by ref but never
        /// reassigned.
        /// </summary>
        protected void parseIpVersion(ref XmlNode node)
        {
            try
            {
                IPVersion = (IPVersions)Enum.Parse(typeof(IPVersions), node.Attributes.GetNamedItem("ipVersion").Value, true);
            }
            catch (Exception)
            {
                IPVersion = IPVersions.IPv4;
            }
        }
	}
}
