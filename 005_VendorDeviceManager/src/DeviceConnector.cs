/*
 * Socket connector for one named device. Each request is decoded as text and passed to Received
 * handlers. Any reply they set is sent back as UTF-8, and a handler that sets EventUri also
 * updates the stored EventMask.
 */
using System;
using System.Text;

namespace VendorDeviceManager
{
	/// <summary>
	/// Summary description for DeviceConnector.
	/// </summary>
	public class DeviceConnector : SocketConnector
	{
		public DeviceConnector(string device, int port) : base(port)
		{
			Device = device;
			// The mask starts at Complete and changes only when a handler sets EventUri.
			EventMask = (byte)EventCategories.Complete;
		}

		public string Device { get; private set; }

		public byte EventMask { get; private set; }

		public BioBXml.BioBPositionTypes CurrentBioPos { get; set; }

		private EventHandler<DeviceConnectorReceivedArgs> _received = delegate(object p, DeviceConnectorReceivedArgs q) {};
		public event EventHandler<DeviceConnectorReceivedArgs> Received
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

		protected override void OnReceiveRequest(SocketConnectorState state)
		{
			DeviceConnectorReceivedArgs args = new DeviceConnectorReceivedArgs(Device, state.ReceivedToString());
			_received(this, args);
			
			// The mask is copied only when EventUri is non-null, so a handler that sets EventMask
			// alone changes nothing.
			if(args.EventUri != null)
			{
				EventMask = args.EventMask;
			}

			if(args.Response != null)
			{
				byte[] response = Encoding.UTF8.GetBytes(args.Response);
				Send(response, state);
			}

			// Only a handled request clears ContainsData; otherwise the flag is left as it was.
			if(args.Handled)
			{
				state.ContainsData = false;
			}
		}
	}
}
