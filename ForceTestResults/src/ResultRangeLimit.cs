/*
 * Range limit with a display color. ShowOnGraph follows IsEnabled, the range counts as edited only
 * when a bound is positive, and Load reads enablement, bounds, units and an optional color from a
 * data row, logging failures.
 */
using AltaRo.Common;
using System.Data;
using System.Windows.Media;
using TypedUnits;

namespace ForceTestResults
{
    public class ResultRangeLimit : RangeLimit
    {
        Color _color;
        static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Only positive values count. A range of zero or negative bounds is treated as not edited,
        /// and ToString returns an empty string for it.
        /// </summary>
        public bool IsEdited => Start.Value > 0 || End.Value > 0;
        public Color Color { get => _color; set => SetProperty(ref _color, value); }

        void ResetColor()
        {
            // Default color, also restored by Reset.
            Color = Color.FromArgb(255, 181, 230, 29);
        }

        protected override void OnIsEnableChanged()
        {
            // Setting IsEnabled overwrites ShowOnGraph, so ShowOnGraph has to be assigned after
            // IsEnabled to keep a different value.
            ShowOnGraph = IsEnabled;
        }

        public ResultRangeLimit() : this(new BindableAmount(new Amount(0, Unit.None)), new BindableAmount(new Amount(0, Unit.None)))
        {
        }

        public ResultRangeLimit(BindableAmount start, BindableAmount end) : base(start, end)
        {
            ResetColor();
        }

        public override object Clone()
        {
            // Start and End are replaced through the setters after construction. The color is set
            // through the field, so no color notification is raised.
            return new ResultRangeLimit()
            {
                Start = new BindableAmount(Start.Value, Start.Unit),
                End = new BindableAmount(End.Value, End.Unit),
                IsEnabled = IsEnabled,
                ShowOnGraph = ShowOnGraph,
                _color = _color,
            };
        }

        public override void Load(System.Data.DataRow dRow)
        {
            try
            {
                // IsEnabled is read before ShowOnGraph because of the OnIsEnableChanged hook; this
                // order lets the stored RangeShowGraph value win.
                this.IsEnabled = dRow["RangeEnabled"].ToString() == "1";
                this.ShowOnGraph = dRow["RangeShowGraph"].ToString() == "1";
                float startValue = -1;
                // The -1 start value does not survive a failed parse, because TryParse sets 0 on
                // failure.
                float.TryParse(dRow["RangeStart"].ToString(), out startValue);

                var startUnit = dRow["RangeStartUnit"].ToString();
                float endValue = -1;
                float.TryParse(dRow["RangeEnd"].ToString(), out endValue);

                var endUnit = dRow["RangeEndUnit"].ToString();
                Start.Value = startValue;
                Start.Unit = new Amount(0, startUnit).Unit;
                End.Value = endValue;
                End.Unit = new Amount(0, endUnit).Unit;

                // A null color cell keeps the current color. Otherwise the text is parsed by the
                // WPF ColorConverter, and a bad string throws into the catch below.
                if (dRow["Color"] != DBNull.Value)
                {
                    string colorStr = dRow["Color"].ToString();
                    Color = (Color)ColorConverter.ConvertFromString(colorStr);
                }
            }
            catch (Exception ex)
            {
                // Fields assigned before the failure keep their new values, and the exception is
                // logged rather than passed on.
                _logger.Error($"Error while loading TimeRange:{ex.Message}", ex);
            }
        }

        public override void Reset()
        {
            // Clears only the values and the color. Units, IsEnabled and ShowOnGraph keep their
            // state, because base.Reset is not called.
            if (this.Start != null)
                this.Start.Value = 0;
            if (this.End != null)
                this.End.Value = 0;
            ResetColor();
        }

        public override bool AreEqual(IResultLimit limit)
        {
            // Adds the color to the base comparison of bounds and IsEnabled.
            return limit is ResultRangeLimit rangeLimit && base.AreEqual(limit) && _color == rangeLimit._color;
        }

        public override void CopyFrom(IResultLimit obj)
        {
            // The base copy is skipped when bounds, IsEnabled and ShowOnGraph already match, but
            // the color is still copied from another ResultRangeLimit.
            base.CopyFrom(obj);
            if (obj is ResultRangeLimit limit)
            {
                this.Color = limit.Color;
            }
        }

        public override string ToString()
        {
            // Prints the bounds in stored order, unlike RangeLimit, which puts the lower bound
            // first.
            if (!IsEdited) return string.Empty;
            else return $"[{this.Start} - {this.End}]";
        }
    }
}
