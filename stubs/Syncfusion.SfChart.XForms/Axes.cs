// Stand-in for Syncfusion.SfChart.XForms' axes: plain settings kept for the chart to draw; the label format is used.
namespace Syncfusion.SfChart.XForms
{
    public class ChartAxis
    {
        public ChartAxisLabelStyle LabelStyle { get; set; } = new ChartAxisLabelStyle();
    }

    public class ChartAxisLabelStyle
    {
        public string LabelFormat { get; set; }
    }

    public class NumericalAxis : ChartAxis
    {
        public NumericalPadding RangePadding { get; set; }
        public double? Minimum { get; set; }
        public double? Maximum { get; set; }
    }

    public enum NumericalPadding
    {
        Additional
    }

    public class DateTimeAxis : ChartAxis
    {
        public DateTimeIntervalType IntervalType { get; set; }
        public double PlotOffset { get; set; }
        public double AutoScrollingDelta { get; set; }
        public DateTimeDeltaType AutoScrollingDeltaType { get; set; }
    }

    /// <summary>
    /// Syncfusion's DateTimeIntervalType also has unit values such as Days and Months; this stub
    /// keeps only Auto.
    /// </summary>
    public enum DateTimeIntervalType
    {
        Auto
    }

    public enum DateTimeDeltaType
    {
        Days
    }
}
