using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using RALMEFEN.Devices;
using RALMEFEN.Jallatix.Devices.Enums;
using RALMEFEN.Test.Common;
using StandardUnits;
using TypedUnits;

namespace RALMEFEN.Jallatix.Devices.Simulation
{
    /// <summary>
    /// A gauge without hardware. After SetParameters it replays the readings stored in the
    /// folder's separated-text files (by file name, then line; lines that are not all numbers are
    /// skipped), one reading a line, the columns in the order and units of the quantity/unit
    /// pairs; after the last line it starts again. Zero takes the present values as the new
    /// zero; the peaks are those of its own quantity since then.
    /// </summary>
    public class SimulationDevice : ExtendedMeasuringDeviceBase
    {
        private static readonly char[] Separators = { ',', ';', '\t' };
        private readonly object _sync = new object();
        private readonly EQuantity _quantity;
        private KeyValuePair<EQuantity, Unit>[] _columns = new KeyValuePair<EQuantity, Unit>[0];
        private double[][] _rows = new double[0][];
        private double[] _offsets = new double[0];
        private double[] _last;
        private int _next;
        private double _maximum;
        private double _minimum;

        public SimulationDevice(EQuantity quantityType) : base("Simulation", null, null)
        {
            _quantity = quantityType;
            Model = Name;
            BaseUnit = BaseUnits.GetBaseUnit(quantityType);
            Id = Name;
            IsActive = true;
        }

        public override bool IsSimulatedDevice => true;

        public override string Type => "Simulation";

        protected internal override IEnumerable<EQuantity> Quantities => _columns.Select(p => p.Key).Concat(new[] { _quantity });

        /// <summary>
        /// Pairs are quantity names with the unit their column is in.
        /// </summary>
        public void SetParameters(string folderPath, IEnumerable<KeyValuePair<string, Unit>> quantityUnitPairs)
        {
            var columns = quantityUnitPairs.Select(p => new KeyValuePair<EQuantity, Unit>((EQuantity)Enum.Parse(typeof(EQuantity), p.Key), p.Value)).ToArray();
            var rows = Directory.GetFiles(folderPath).OrderBy(p => p, StringComparer.OrdinalIgnoreCase)
                                .SelectMany(File.ReadLines)
                                .Select(line => line.Split(Separators))
                                .Where(cells => cells.Length >= columns.Length && cells.Take(columns.Length).All(IsNumber))
                                .Select(cells => cells.Take(columns.Length).Select(p => ParseNumber(p.Trim())).ToArray())
                                .ToArray();
            lock (_sync)
            {
                _columns = columns;
                _rows = rows;
                _offsets = new double[columns.Length];
                _last = null;
                _next = 0;
                _maximum = _minimum = 0;
            }
        }

        private static bool IsNumber(string text) => double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out _);

        public override void Connect()
        {
        }

        public override void Disconnect() => Measurement.StopDataCollection();

        protected internal override IEnumerable<KeyValuePair<string, Amount>> ReadValues()
        {
            lock (_sync)
            {
                if (_rows.Length == 0)
                    return new KeyValuePair<string, Amount>[0];
                _last = _rows[_next];
                _next = (_next + 1) % _rows.Length;
                var values = _columns.Select((column, i) => new KeyValuePair<string, Amount>(Identifier(column.Key), new Amount(_last[i] - _offsets[i], column.Value))).ToArray();
                var own = Array.FindIndex(_columns, p => p.Key == _quantity);
                if (own >= 0)
                {
                    _maximum = Math.Max(_maximum, values[own].Value.Value);
                    _minimum = Math.Min(_minimum, values[own].Value.Value);
                }

                return values;
            }
        }

        protected internal override void Zero()
        {
            lock (_sync)
            {
                if (_last != null)
                    _offsets = _columns.Select((column, i) => column.Key == EQuantity.Time ? 0 : _last[i]).ToArray();
                _maximum = _minimum = 0;
            }
        }

        protected internal override PeakReading ReadPeak(EPeak peak)
        {
            var unit = _columns.FirstOrDefault(p => p.Key == _quantity).Value ?? BaseUnit;
            return new PeakReading(Identifier(_quantity), new Amount(peak == EPeak.Tension ? _maximum : _minimum, unit), null);
        }

        /// <summary>
        /// Reversed polarity: the largest reading is the tension peak, as for tension tests.
        /// </summary>
        protected internal override bool ReadPolarity() => false;

        protected internal override void SetFilter(EFilter option, int value)
        {
        }
    }
}
