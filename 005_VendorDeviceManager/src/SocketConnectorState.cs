/*
 * Holds one TCP connection with a 1024-byte receive buffer and a growing array of all bytes
 * received on it, which the owner reads as text or bytes and clears once it has handled them.
 */
namespace VendorDeviceManager
{
    using System;
    using System.Linq;
    using System.Net.Sockets;
    using System.Text;

    public class SocketConnectorState : IDisposable
    {
        private byte[]
                _data = new byte[0];
        /// <summary>
        /// The receive calls of the owner fill this array directly.
        /// </summary>
        public byte[]
                Buffer = new byte[_size];
        /// <summary>
        /// A const can be used in the field initializer above even though it is declared later.
        /// </summary>
        const int
                _size = 1024;
        ~SocketConnectorState()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// A call from the finalizer leaves the socket alone.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing == true && Handler != null)
            {
                try
                {
                    Handler.Disconnect(false);
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
                Handler.Close();
            }
        }
        public Socket Handler { get; set; }

        public bool ContainsData
        {
            get { return _data != null && _data.Length > 0; }
            // Setting false discards the collected data and replaces the buffer; setting true has
            // no effect.
            set { if (!value) { _data = new Byte[0]; Buffer = new Byte[_size]; }; }
        }

        public bool Connected
        {
            get
            {
                // A zero-wait read poll that reports readable while no bytes are available means
                // the peer closed or reset the connection.
                if (Handler.Available == 0 && Handler.Poll(0, SelectMode.SelectRead))
                    return false;
                else return true;
            }
        }

        public string ReceivedToString()
        {
            return Encoding.UTF8.GetString(_data);
        }

        public byte[] ReceivedToBytes()
        {
            return _data;
        }

        public void Append(byte[] received)
        {
            // Each call copies the whole collected array into a new one.
            _data = _data.Concat(received).ToArray();
        }
    }
}
