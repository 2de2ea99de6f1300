/*
 * Transport-neutral contract for opening, reading and writing a device link. The serial and HID
 * classes implement it, and CommGPIB uses it. String members encode and decode with
 * CommunicationEncoding, and TimeOut is in milliseconds.
 */
using System;
using System.Text;
using System.Threading.Tasks;

namespace RALMEFEN.Communication
{
    public interface ICommunication : IDisposable
    {
        Encoding CommunicationEncoding { get; set; }
        IConnection Connection { get; }
        int TimeOut { get; set; }
        bool IsOpen { get; }
        string NewLine { get; set; }
        void Close();
        void Flush();
        void Open();
        Task OpenAsync();
        string Read();
        byte[] Read(int numberOfBytes);
        string ReadLine();
        Task<string> ReadAsync();
        Task<byte[]> ReadAsync(int numberOfBytes);
        string ReadExisting();
        void Write(string command);
        void Write(byte[] bytes);
        Task WriteAsync(string command);
        Task WriteAsync(byte[] bytes);
        void WriteLine(string command);
    }
}
