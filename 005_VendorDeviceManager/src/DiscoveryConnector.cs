/*
 * Locates a discovery service. Factory tries each given port against a configured address, then
 * localhost, then the machine's host name, and returns the first connector that reports Connected.
 * When all three attempts fail for a port, the static Failed event lets subscribers request a
 * retry, which pauses five seconds before the next port. Received messages go to handlers as text
 * and are always marked consumed.
 */
using System;
using System.Globalization;
using System.Configuration;
using System.Threading;

namespace VendorDeviceManager
{
	public class DiscoveryConnectorFailedArgs : EventArgs
	{
		public DiscoveryConnectorFailedArgs()
		{
			Retry = false;
		}

		public bool Retry { get; set; }
	}

	public class DiscoveryConnector : SocketConnector
	{
		/// <summary>
		/// Protected, so callers outside the type hierarchy obtain instances through Factory.
		/// </summary>
		protected DiscoveryConnector(Uri uri) : base(uri)
		{
			
		}

		private EventHandler<DiscoveryConnectorReceivedArgs> _received = delegate(object p, DiscoveryConnectorReceivedArgs q) {};
		public event EventHandler<DiscoveryConnectorReceivedArgs> Received
		{
			add
			{
				lock(this)
				{ _received += value; }
			}

			remove
			{
				lock(this)
				{ _received -= value; }
			}
		}

		/// <summary>
		/// Static, so one subscription covers every Factory call; the lock is taken on the type
		/// object because no instance is involved.
		/// </summary>
		private static EventHandler<DiscoveryConnectorFailedArgs> _failed = delegate(object p, DiscoveryConnectorFailedArgs q) { };
		public static event EventHandler<DiscoveryConnectorFailedArgs> Failed
		{
			add
			{
				lock(typeof(DiscoveryConnector))
				{ _failed +=  value; }
			}

			remove
			{
				lock(typeof(DiscoveryConnector))
				{ _failed -= value; }
			}
		}

		protected override void OnReceiveRequest(SocketConnectorState state)
		{
			DiscoveryConnectorReceivedArgs args = new DiscoveryConnectorReceivedArgs(state.ReceivedToString());
			_received(this, args);			
			state.ContainsData = false;
		}
      
		public static DiscoveryConnector Factory(int[] ports)
		{
			DiscoveryConnector discoveryConnector = null;
            // The loop ends only by returning: either a connected connector, or null once a Failed
            // handler leaves Retry false. After the last port it starts again at the first.
            while (true)
            {
                foreach (int port in ports)
                {
                    string ip = ConfigurationManager.AppSettings["DmIpAddress"];

                    if (!string.IsNullOrEmpty(ip))
                    {
                        var ubIp = new System.UriBuilder("tcp", ip, port);
                        discoveryConnector = new DiscoveryConnector(ubIp.Uri);

                        if (discoveryConnector.Connected)
                        { return discoveryConnector; }
                    }

                    Uri connecting = new Uri(string.Format(CultureInfo.InvariantCulture, "tcp://localhost:{0}", port.ToString(CultureInfo.InvariantCulture)));
                    discoveryConnector = new DiscoveryConnector(connecting);
                    if (discoveryConnector.Connected)
                    { return discoveryConnector; }

                    var ub = new System.UriBuilder("tcp", System.Net.Dns.GetHostName(), port);
                    discoveryConnector = new DiscoveryConnector(ub.Uri);
                    if (discoveryConnector.Connected)
                    { return discoveryConnector; }

                    DiscoveryConnectorFailedArgs args = new DiscoveryConnectorFailedArgs();
                    // The sender is the last, unconnected attempt, the one made against the
                    // host-name address.
                    _failed(discoveryConnector, args);
                    if (!args.Retry)
                    { return null; }

                    Thread.Sleep(5000);
                }
            }
		}
	}
}
