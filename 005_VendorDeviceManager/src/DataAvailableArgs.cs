/*
 * Event data carrying a fixed port plus settable event and request id strings.
 */
using System;

namespace VendorDeviceManager
{
	public class DataAvailableArgs : EventArgs
	{
		public DataAvailableArgs(int port)
		{
			Port = port;
		}

		public int Port { get; private set; }

		public string Event
		{
			get;
			set;
		}

		public string ReqId
		{
			get;
			set;
		}
	}
}
