using Dundas.Charting.WinControl;

namespace Welsaro.Datum.Utils
{
    public static class UnitUtil
    {
        /// <summary>
        /// Fills the series with the points and labels the chart area's rate axis in the units.
        /// </summary>
        public static void adjustChartForRate(Chart chart, int chartAreaIndex, string unitsName, float[] xSeries, float[] ySeries, Series series)
        {
            series.Points.Clear();
            for (int i = 0; i < xSeries.Length && i < ySeries.Length; i++)
                series.Points.AddXY(xSeries[i], ySeries[i]);
            chart.ChartAreas[chartAreaIndex].AxisY.Title = "Rate (" + unitsName + ")";
        }
    }
}
