/*
 * Carries one received request, and the connector it came from, to Received handlers; a handler
 * may set a reply and mark the request Handled, and the connector then acts on both.
 */
using System;

namespace VendorDeviceManager
{
	public class DataConnnectorReceivedArgs : EventArgs
	{
		private byte[] _request;
		private byte[] _response;

		public DataConnnectorReceivedArgs(SocketConnector connector, byte[] request)
		{
			Connector = connector;
			_request = request;
			Handled = false;
		}

		public SocketConnector Connector { get; private set; }
		public bool Handled { get; set; }

		public byte[] GetRequest()
		{
			return _request;
		}

		public void SetResponse(byte[] response)
		{
			_response = response;
		}

		public byte[] GetResponse()
		{
			return _response;
		}
	}
}
