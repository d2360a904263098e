// Stand-in for the chart library: the axes a plotter labels its ticks with.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Microsoft.Research.DynamicDataDisplayM10.Charts
{
    /// <summary>
    /// An axis: where its ticks stand in a visible range and how each is labelled.
    /// </summary>
    public abstract class AxisBase
    {
        private const int TickCount = 5;

        internal virtual IEnumerable<double> Ticks(double min, double max)
        {
            for (int i = 0; i <= TickCount; i++)
            {
                yield return min + (max - min) * i / TickCount;
            }
        }

        internal abstract string Label(double value);
    }

    /// <summary>
    /// The plain number axis a plotter uses where none is set.
    /// </summary>
    internal class NumericAxis : AxisBase
    {
        internal override string Label(double value)
        {
            return value.ToString("0.##", CultureInfo.CurrentCulture);
        }
    }

    /// <summary>
    /// A time axis: a date is drawn at its number of seconds.
    /// </summary>
    public class HorizontalDateTimeAxis : AxisBase
    {
        public double ConvertToDouble(DateTime date)
        {
            return date.Ticks / (double)TimeSpan.TicksPerSecond;
        }

        internal override string Label(double value)
        {
            double ticks = value * TimeSpan.TicksPerSecond;
            if (ticks < DateTime.MinValue.Ticks || ticks > DateTime.MaxValue.Ticks)
            {
                return "";
            }
            return new DateTime((long)ticks).ToString("HH:mm:ss", CultureInfo.CurrentCulture);
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplayM10.Charts.Axes
{
    /// <summary>
    /// The tick a label is asked for.
    /// </summary>
    public class TickInfo
    {
        public int Tick { get; set; }
    }

    /// <summary>
    /// Makes the labels of an integer axis: the formatter's text where one is set, else the
    /// number.
    /// </summary>
    public class IntegerLabelProvider
    {
        public Func<TickInfo, string> CustomFormatter { get; set; }

        internal string Label(int tick)
        {
            if (CustomFormatter == null)
            {
                return tick.ToString(CultureInfo.CurrentCulture);
            }
            return CustomFormatter(new TickInfo { Tick = tick });
        }
    }

    /// <summary>
    /// A vertical axis with a tick at each whole number.
    /// </summary>
    public class VerticalIntegerAxis : AxisBase
    {
        private const int MaxTicks = 20;
        private readonly IntegerLabelProvider labelProvider = new IntegerLabelProvider();

        public IntegerLabelProvider LabelProvider
        {
            get { return labelProvider; }
        }

        internal override IEnumerable<double> Ticks(double min, double max)
        {
            int step = Math.Max(1, (int)Math.Ceiling((max - min) / MaxTicks));
            for (double tick = Math.Ceiling(min / step) * step; tick <= max; tick += step)
            {
                yield return tick;
            }
        }

        internal override string Label(double value)
        {
            return labelProvider.Label((int)Math.Round(value));
        }
    }
}
