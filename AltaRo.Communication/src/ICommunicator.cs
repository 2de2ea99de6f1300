/*
 * Declares the port, data rate and device kind enumerations and the contract a communicator
 * follows. A communicator connects to a GaugeDevice, reports scans and disconnections through
 * events, runs, pauses and stops tests, jogs, zeroes and reads peak registers.
 */
using System;
using System.Collections.Generic;
using RALMEFEN.Jallatix.Devices;
using RALMEFEN.Devices;
using RALMEFEN.Test.Creation;

namespace AltaRo.Communication
{
    /// <summary>
    /// Specifies type of communication port
    /// </summary>
    [Flags]
    public enum ECommunication
    {
        /// <summary>
        /// Because the enum is a flag set, ports combine; for example, RS232 | USB has the value 3.
        /// </summary>
        RS232 = 1,

        USB = 2
    }

    /// <summary>
    /// Values are powers of two, though this enum carries no Flags attribute.
    /// </summary>
    public enum EDatarate
    {
        High = 1,

        Medium = 2,

        Low = 4
    }

    public enum EDevice
    {
        /// <summary>
        /// None, with value 0, is what an uninitialized EDevice field holds.
        /// </summary>
        None = 0,

        DF2 = 1,

        DF3 = 2,

        TCM = 3
    }

    public delegate void DeviceScannedHandler(object sender, DeviceScanEventArgs e);

    public interface ICommunicator
    {
        bool IsConnected { get; }

        bool TcmConnected { get; }

        IEnumerable<AttachedDataSourceDescriptor> ConnectedDataSources { get; }

        AttachedDataSourceDescriptor[] ExecutingDataSource { get; set; }

        AttachedDataSourceDescriptor PrimaryMeasuringSource { get; }

        event DeviceScannedHandler DeviceScanned;

        event EventHandler<GaugeDeviceEventArgs> Disconnected;

        bool Connect(GaugeDevice device);

        void Disconnect();

        void Reset(EZero resetOption);

        void StartPeriodic(int dataRate);

        bool Start(DfTestBase testBase);

        bool Stop();

        bool Pause();

        bool Resume();

        void Jog(EJog direction, bool enable);

        /// <summary>
        /// Get peak readings from Device Firmware
        /// </summary>
        PeakReading[] GetPeakRegisters();

        /// <summary>
        /// Determine the polarity reading is given on which load direction
        /// </summary>
        /// <param name="normalDirection">normal = true, reverse = false</param>
        bool IsInPositivePolarity(bool normalDirection);
    }
}
