/*
 * Disposable, connectable device that reports its type, name, connection state and attached data
 * sources. It reads and writes commands whole or by line, and reads its configuration.
 */
using System;

namespace RALMEFEN.Devices
{
    public interface IDevice : IDisposable
    {
        string Type { get; }
        bool Connected { get; }
        string Name { get; }
        IAttachedDataSource[] AttachedDataSources { get; }
        void Connect();
        void Disconnect();
        IResponse Read(ICommand command);
        IResponse ReadLine(ICommand command);
        IDeviceConfiguration ReadConfiguration();
        void Write(ICommand command);
        void WriteLine(ICommand command);
    }
}
