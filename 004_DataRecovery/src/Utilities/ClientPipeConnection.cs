/*
 * Defines a connect, write, read and close contract for talking to another process and implements
 * it over a named pipe client. Each message is a 4-byte length followed by that many UTF-8 bytes.
 * Write and Read share the stream opened by Connect, so Connect must come first. Close or Dispose
 * releases the stream.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace DataRecovery.Utilities
{
    /// <summary>
    /// 与另一进程通信的连接：每次交换先Connect，Write一条消息，需要回答时Read一条，然后Close
    /// </summary>
    public interface IInterProcessConnection : IDisposable
    {
        void Connect();

        void Write(string message);

        string Read();

        void Close();
    }

    /// <summary>
    /// 命名管道的客户端。每条消息是4字节（小端）长度加UTF-8文字
    /// </summary>
    public class ClientPipeConnection : IInterProcessConnection
    {
        private readonly string _pipeName;

        private readonly string _serverName;

        private NamedPipeClientStream _stream;

        /// <summary>
        /// 连接等待的最长时间（毫秒）
        /// </summary>
        private const int ConnectTimeout = 5000;

        public ClientPipeConnection(string pipeName, string serverName)
        {
            _pipeName = pipeName;
            _serverName = serverName;
        }

        public void Connect()
        {
            // Closing first means a repeated Connect replaces the old stream instead of leaving it
            // open.
            Close();
            _stream = new NamedPipeClientStream(_serverName, _pipeName, PipeDirection.InOut);
            // Throws TimeoutException when no server accepts within 5 seconds.
            _stream.Connect(ConnectTimeout);
        }

        public void Write(string message)
        {
            byte[] data = Encoding.UTF8.GetBytes(message);
            // The prefix counts bytes, not characters: "é" is 2 UTF-8 bytes, so the prefix is 2.
            // BitConverter uses the machine's byte order.
            _stream.Write(BitConverter.GetBytes(data.Length), 0, 4);
            _stream.Write(data, 0, data.Length);
            _stream.Flush();
        }

        public string Read()
        {
            byte[] length = ReadExactly(4);
            // The prefix fixes how many bytes follow; a length of 0 yields "".
            return Encoding.UTF8.GetString(ReadExactly(BitConverter.ToInt32(length, 0)));
        }

        private byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            int offset = 0;
            // A pipe Read may return fewer bytes than asked for, so the loop repeats. A return of
            // 0 means the server closed mid-message.
            while (offset < count)
            {
                int read = _stream.Read(buffer, offset, count - offset);
                if (read <= 0)
                {
                    throw new EndOfStreamException("The pipe closed before the message ended.");
                }
                offset += read;
            }
            return buffer;
        }

        public void Close()
        {
            if (_stream != null)
            {
                _stream.Dispose();
                _stream = null;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
