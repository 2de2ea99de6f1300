/*
 * Abstract base for devices that work through an injected ICommunication channel. It opens the
 * channel on Connect and closes it on Disconnect, and each call first checks whether the channel
 * is open. Connected reports the channel's open state, and Dispose closes and releases the
 * channel. Subclasses supply Type and the read, write and configuration methods, and set Name and
 * AttachedDataSources.
 */
using RALMEFEN.Communication;
using System;

namespace RALMEFEN.Devices
{
    public abstract class DeviceBase : IDevice
    {
        public DeviceBase(ICommunication communication)
        {
            _communication = communication;
        }
        public abstract string Type { get; }
        public bool Connected
        {
            get
            {
                return _communication.IsOpen;
            }
        }
        public string Name { get; protected set; }
        public IAttachedDataSource[] AttachedDataSources { get; protected set; }

        private bool _disposed;
        protected ICommunication _communication;

        private DeviceBase() { }

        /// <summary>
        /// The body runs only once. On the first call the channel is closed and disposed only when
        /// disposing is true. In either case the reference is then dropped and the object is marked
        /// disposed, so later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing && _communication != null)
                {
                    _communication.Close();
                    _communication.Dispose();
                }
                _communication = null;
                _disposed = true;
            }
        }

        public abstract IResponse Read(ICommand command);
        public abstract IResponse ReadLine(ICommand command);
        public abstract IDeviceConfiguration ReadConfiguration();

        public abstract string Read();

        public virtual void Connect()
        {
            if (!_communication.IsOpen)
                _communication.Open();
        }

        public virtual void Disconnect()
        {
            if (Connected)
                _communication.Close();
        }

        public abstract void Write(ICommand command);
        public abstract void WriteLine(ICommand command);

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
