using System.Collections.Generic;
using RALMEFEN.Communication;
using RALMEFEN.Devices;
using StandardUnits;
using TypedUnits;

namespace RALMEFEN.Jallatix.Devices
{
    /// <summary>
    /// TCM motorised test stand: its reading is the crosshead position, with the load of the gauge
    /// on it. Speeds go to the stand in mm/min ("SPEED"), moves as "JOG UP", "JOG DOWN", "STOP"
    /// and "HOME" (back to the zero position).
    /// </summary>
    public class TCMDevice : ExtendedMeasuringDeviceBase, IExtensionOperation
    {
        public TCMDevice(string name, ICommunication communication)
            : base(name, communication, null)
        {
            Speed = Amount.DefualtOne(SpeedUnits.InchPerMinute);
            AttachedDataSources = new IAttachedDataSource[] { new TCMLoadCell(this) };
        }

        public override string Type => "TCM";

        protected internal override IEnumerable<EQuantity> Quantities => new[] { Quantity, EQuantity.Force };

        public Amount Speed { get; set; }

        /// <summary>
        /// Puts the stand under the program's control.
        /// </summary>
        public void Activate() => Exchange("ACTIVATE");

        /// <summary>
        /// Makes the present position the zero position.
        /// </summary>
        public void SetZero() => Zero();

        public void ReturnToZero() => Exchange("HOME");

        public void Jog(EJog direction) => Jog(direction, Speed);

        public void Jog(EJog direction, Amount speed)
        {
            Exchange($"SPEED {FormatNumber(speed.ConvertedTo(SpeedUnits.MilliMeterPerMinute).Value)}");
            Exchange(direction == EJog.Up ? "JOG UP" : "JOG DOWN");
        }

        public void StopJog() => Exchange("STOP");
    }
}
