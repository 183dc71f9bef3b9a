/*
 * Charts a download's samples as throughput against elapsed seconds, with a text summary docked
 * below the chart. Both update methods build their data on the caller's thread and hand the
 * control changes to OnOwnThread, which moves them onto the form's thread when the caller is on
 * another one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Dundas.Charting.WinControl;
using Welsaro.Datum.Utils;

namespace Datum
{
    /// <summary>
    /// Shows a UDP download's throughput over elapsed time and its summary. The updates may come
    /// from any thread.
    /// </summary>
    public class FormThroughput : Form
    {
        private readonly Chart _chart = new Chart { Dock = DockStyle.Fill };
        private readonly Series _series = new Series();
        private readonly Label _summary = new Label { Dock = DockStyle.Bottom, Height = 40 };

        public FormThroughput()
        {
            Text = "Throughput";
            Size = new Size(640, 420);
            _chart.ChartAreas.Add(new ChartArea());
            _chart.ChartAreas[0].AxisX.Title = "Elapsed (s)";
            _chart.Series.Add(_series);
            Controls.Add(_chart);
            Controls.Add(_summary);
        }

        public void UpdateUdpDownload(UdpDownloadData data)
        {
            // Takes array snapshots now, because with BeginInvoke the update runs later and the
            // lists may change in the meantime.
            float[] elapsedSecs = data.elapsedSecs.ToArray();
            float[] throughputs = data.throughputs.ToArray();
            OnOwnThread(() =>
            {
                // Chart area 0 is the one the constructor adds.
                UnitUtil.adjustChartForRate(_chart, 0, "kbps", elapsedSecs, throughputs, _series);
                _chart.Invalidate();
            });
        }

        public void UpdateUdpDownloadSummary(UdpDownloadSummary summary)
        {
            string text = string.Format("Received: {0}   Out of order: {1}   Missing: {2}\nThroughput ratio: {3}   Jitter: {4}",
                summary.packetsReceived, summary.packetsOutOfOrder, summary.packetsMissing, summary.throughputRatio, summary.jitter);
            OnOwnThread(() => _summary.Text = text);
        }

        private void OnOwnThread(Action update)
        {
            // From another thread, BeginInvoke queues the update and returns without waiting for
            // it. On the form's own thread the update runs at once.
            if (InvokeRequired)
                BeginInvoke(update);
            else
                update();
        }
    }
}
