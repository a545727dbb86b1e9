/*
 * Socket connector tied to a named device. Each request is passed as bytes to Received handlers,
 * any reply they set is sent back, and the data flag is cleared when a request is handled. The
 * connector also holds an image record under a lock.
 */
using System;

namespace VendorDeviceManager
{
	public class VideoConnector : SocketConnector
	{
		private byte[] _imageRecord;

		public VideoConnector(string device, int port) : base(port)
		{
			Device = device;
		}

		public string Device { get; private set; }

		private EventHandler<DataConnnectorReceivedArgs> _received = delegate(object p, DataConnnectorReceivedArgs q) {};
		public event EventHandler<DataConnnectorReceivedArgs> Received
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
		/// Both accessors lock this instance, the same lock that guards changes to event
		/// subscriptions.
		/// </summary>
		public void SetImageRecord(byte[] fir)
		{
			lock(this)
			{
				_imageRecord = fir;
			}
		}

		public byte[] GetImageRecord()
		{	
			lock(this)
			{
				return _imageRecord;
			}
		}

		protected override void OnReceiveRequest(SocketConnectorState state)
		{
			DataConnnectorReceivedArgs args = new DataConnnectorReceivedArgs(this, state.ReceivedToBytes());
			_received(this, args);
			
			byte[] response = args.GetResponse();
			if(response != null)
			{ Send(response, state); }

			if(args.Handled)
			{
				state.ContainsData = false;
			}
		}
	}
}
