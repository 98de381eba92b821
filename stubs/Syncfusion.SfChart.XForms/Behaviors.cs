// Stand-in for Syncfusion.SfChart.XForms' chart behaviours: the tooltip and zoom-pan settings the chart is given.
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public class ChartBehavior
    {
    }

    public class ChartTooltipBehavior : ChartBehavior
    {
        public Color BackgroundColor { get; set; }
        public double BorderWidth { get; set; }
        public Color BorderColor { get; set; }
        public Color TextColor { get; set; }
        public Thickness Margin { get; set; }
        public int Duration { get; set; }
        public double FontSize { get; set; }
        public string FontFamily { get; set; }
    }

    public class ChartZoomPanBehavior : ChartBehavior
    {
    }
}
