// Stand-in for Syncfusion.SfChart.XForms.SfChart: the chart view holds the series, axes and behaviours it is given.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public class SfChart : View
    {
        public List<AreaSeries> Series { get; } = new List<AreaSeries>();
        public List<ChartBehavior> ChartBehaviors { get; } = new List<ChartBehavior>();
        public ChartAxis PrimaryAxis { get; set; }
        public ChartAxis SecondaryAxis { get; set; }

        // Not a Syncfusion API: what the chart draws, as text for the phone's screen. First the notice an unlicensed
        // build draws (Syncfusion.Licensing here accepts no key), then each series' points in order, x and y read
        // through its binding paths and written in the primary and secondary axes' label formats.
        public IList<string> DrawnText()
        {
            var lines = new List<string> { "This chart was built with an unlicensed charting library; register a valid licence key to remove this notice." };
            foreach (var series in Series)
                foreach (var item in series.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
                    lines.Add(Format(item, series.XBindingPath, PrimaryAxis) + "  " + Format(item, series.YBindingPath, SecondaryAxis));
            return lines;
        }

        static string Format(object item, string path, ChartAxis axis) =>
            ((IFormattable)item.GetType().GetProperty(path).GetValue(item)).ToString(axis?.LabelStyle.LabelFormat, null);
    }
}
