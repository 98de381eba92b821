// Stand-in for Syncfusion.SfChart.XForms' AreaSeries and its data marker: plain settings kept for the chart to draw.
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public class AreaSeries
    {
        public IEnumerable ItemsSource { get; set; }
        public string XBindingPath { get; set; }
        public string YBindingPath { get; set; }
        public Color Color { get; set; }
        public double Opacity { get; set; }
        public Color StrokeColor { get; set; }
        public double StrokeWidth { get; set; }
        public ChartDataMarker DataMarker { get; set; }
        public bool EnableAnimation { get; set; }
        public bool EnableTooltip { get; set; }
        public DataTemplate TooltipTemplate { get; set; }
    }

    public class ChartDataMarker
    {
        public bool ShowMarker { get; set; }
        public Color MarkerColor { get; set; }
        public DataMarkerType MarkerType { get; set; }
        public bool ShowLabel { get; set; }
    }

    /// <summary>
    /// Syncfusion's DataMarkerType offers other marker shapes too; this stub has Ellipse alone.
    /// </summary>
    public enum DataMarkerType
    {
        Ellipse
    }
}
