// Stand-in for the Dundas WinForms chart (Dundas.Charting.WinControl), which is not served, and
// Mono's own chart is unimplemented. A plain WinForms control that draws its series as lines,
// with only the members the project calls.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Dundas.Charting.WinControl
{
    public class Chart : Control
    {
        public List<ChartArea> ChartAreas { get; } = new List<ChartArea>();
        public List<Series> Series { get; } = new List<Series>();

        public Chart()
        {
            DoubleBuffered = true;
            BackColor = Color.White;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle plot = new Rectangle(40, 20, Width - 60, Height - 50);
            e.Graphics.DrawRectangle(Pens.Gray, plot);
            if (ChartAreas.Count > 0)
            {
                e.Graphics.DrawString(ChartAreas[0].AxisY.Title, Font, Brushes.Black, 2, 2);
                e.Graphics.DrawString(ChartAreas[0].AxisX.Title, Font, Brushes.Black, plot.Left, plot.Bottom + 5);
            }

            List<PointF> all = Series.SelectMany(s => s.Points).ToList();
            if (all.Count < 2)
                return;
            // Both axes run from zero to the largest X and Y over all series, so negative values
            // are drawn outside the frame, whereas the Dundas chart scales its axes to the data.
            float maxX = all.Max(p => p.X), maxY = all.Max(p => p.Y);
            e.Graphics.DrawString(maxY.ToString("0.#"), Font, Brushes.Black, 2, plot.Top);
            e.Graphics.DrawString(maxX.ToString("0.#"), Font, Brushes.Black, plot.Right - 20, plot.Bottom + 5);
            foreach (Series series in Series.Where(s => s.Points.Count > 1))
            {
                PointF[] scaled = series.Points.Select(p => new PointF(
                    plot.Left + (maxX > 0 ? p.X / maxX : 0) * plot.Width,
                    plot.Bottom - (maxY > 0 ? p.Y / maxY : 0) * plot.Height)).ToArray();
                using (Pen pen = new Pen(series.Color, 2))
                    e.Graphics.DrawLines(pen, scaled);
            }
        }
    }

    public class ChartArea
    {
        public Axis AxisX { get; } = new Axis();
        public Axis AxisY { get; } = new Axis();
    }

    public class Axis
    {
        public string Title { get; set; } = "";
    }

    public class Series
    {
        public Color Color { get; set; } = Color.Blue;
        public DataPointCollection Points { get; } = new DataPointCollection();
    }

    public class DataPointCollection : List<PointF>
    {
        public void AddXY(double x, double y)
        {
            Add(new PointF((float)x, (float)y));
        }
    }
}
