// Stand-in for Syncfusion.SfRangeSlider.XForms (not served here): a slider whose user moves snap to its steps or ticks.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfRangeSlider.XForms
{
    public enum Orientation { Horizontal }

    public enum TickPlacement { Inline, TopLeft }

    public enum SnapsTo { None, StepValues, Ticks }

    public enum ToolTipPlacement { None }

    public class ValueEventArgs : EventArgs
    {
        public ValueEventArgs(double value)
        {
            Value = value;
        }

        public double Value { get; }
    }

    public class SfRangeSlider : View
    {
        /// <summary>
        /// These are plain properties in this stub, so no binding can target them, unlike
        /// Syncfusion, where Value, Minimum and the like are bindable properties.
        /// </summary>
        public double RangeStart { get; set; }
        public double RangeEnd { get; set; }
        public Orientation Orientation { get; set; }
        public bool ShowRange { get; set; }
        public bool ShowValueLabel { get; set; }
        public TickPlacement TickPlacement { get; set; }
        public ToolTipPlacement ToolTipPlacement { get; set; }
        public Color TickColor { get; set; }
        public double Minimum { get; set; }
        public double Maximum { get; set; } = 100;
        public double StepFrequency { get; set; } = 1;
        public double TickFrequency { get; set; } = 1;
        public SnapsTo SnapsTo { get; set; }
        public double Value { get; set; }

        public event EventHandler<ValueEventArgs> ValueChanging;

        // The user's drag of the thumb to this value.
        public void Move(double value)
        {
            double step = SnapsTo == SnapsTo.StepValues ? StepFrequency : SnapsTo == SnapsTo.Ticks ? TickFrequency : 0;
            if (step > 0)
                value = Minimum + Math.Round((value - Minimum) / step) * step;
            Value = Math.Max(Minimum, Math.Min(Maximum, value));
            ValueChanging?.Invoke(this, new ValueEventArgs(Value));
        }
    }
}
