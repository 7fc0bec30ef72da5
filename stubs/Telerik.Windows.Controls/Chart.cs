// Stand-in for Telerik UI for WPF charting (RadCartesianChart, axes, data points). Charting is a rendering engine
// that is not rebuilt: the chart holds its axes and draws nothing.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Charting
{
    public enum DateTimeComponent { Date, Month, Year }

    public enum AxisLabelFitMode { None, MultiLine, Rotate }

    public class CategoricalDataPoint
    {
        public object Category { get; set; }
        public double? Value { get; set; }
    }

    public class ScatterDataPoint
    {
        public object Label { get; set; }
        public double? XValue { get; set; }
        public double? YValue { get; set; }
    }
}

namespace Telerik.Windows.Controls.ChartView
{
    public enum ChartPanZoomMode { None, Horizontal }

    public class DateTimeCategoricalAxis : FrameworkElement
    {
        public Telerik.Charting.DateTimeComponent DateTimeComponent { get; set; }
        public Telerik.Charting.AxisLabelFitMode LabelFitMode { get; set; }
        public string LabelFormat { get; set; }
    }
}

namespace Telerik.Windows.Controls
{
    public class RadCartesianChart : Control
    {
        public FrameworkElement HorizontalAxis { get; set; }
    }
}
