/*
 * Carries a device's text request to handlers, which fill in the reply, mark it Handled, and may
 * pick an EventUri and EventMask that DeviceConnector adopts.
 */
using System;

namespace VendorDeviceManager
{
	/// <summary> Device information. </summary>
	public class DeviceConnectorReceivedArgs : EventArgs
	{
		public DeviceConnectorReceivedArgs(string device, string request)
		{
			Device = device;
			Request = request;
			Handled = false;
		}

		public string Device {get; private set;} 

		public string Request { get; private set; }

		/// <summary> Event handled. </summary>
		public bool Handled { get; set; }

		public string Response { get; set; }

		public Uri EventUri { get; set; }

		public byte EventMask { get; set; }
	}
}
