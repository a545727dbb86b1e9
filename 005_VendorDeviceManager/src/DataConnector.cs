using System;

namespace VendorDeviceManager
{
	/// <summary>
	/// Summary description for DataConnector.
	/// </summary>
	public class DataConnector : SocketConnector
	{
		/// <summary>
		/// The array is kept as passed and returned without copying, so changes the caller makes
		/// show through.
		/// </summary>
		private byte[] _imageRecord;

		public DataConnector(byte[] imageRecord, int objects, int error, int port) : base(port)
		{
			_imageRecord = imageRecord;
			Objects = objects;
			Error = error;
		}

		public int Objects { get; private set; }

		public int Error { get; private set; }

		public string ReqId
		{
			get;
			set;
		}

		public byte[] GetImageRecord()
		{
			return _imageRecord;
		}

		/// <summary>
		/// Starts with an empty handler so raising the event never needs a null check.
		/// </summary>
		private EventHandler<DataConnnectorReceivedArgs> _received = delegate(object p, DataConnnectorReceivedArgs q) {};
		public event EventHandler<DataConnnectorReceivedArgs> Received
		{
			add
			{
				// Subscribing and unsubscribing lock on this instance so concurrent changes are
				// not lost.
				lock (this)
				{ _received += value; }
			}

			remove
			{
				lock (this)
				{ _received -= value; }
			}
		}

		protected override void OnReceiveRequest(SocketConnectorState state)
		{
			// Each request, as received so far, is given to the handlers together with this
			// connector, so a handler can reply to the right channel.
			DataConnnectorReceivedArgs args = new DataConnnectorReceivedArgs(this, state.ReceivedToBytes());
			_received(this, args);
			
			byte[] response = args.GetResponse();
			// A handler that sets no response means nothing is sent back.
			if(response != null)
			{ Send(response, state); }

			// Clearing ContainsData marks the received data as consumed; an unhandled request
			// leaves it flagged.
			if(args.Handled)
			{
				state.ContainsData = false;
			}
		}
	}
}
