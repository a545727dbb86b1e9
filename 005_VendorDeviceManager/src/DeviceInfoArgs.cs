/*
 * Event data identifying a device by id and port, built either from a full device record plus its
 * properties or from a bare id.
 */
using System;
using BioBXml;

namespace VendorDeviceManager
{
	public class DeviceInfoArgs : EventArgs
	{
		public DeviceInfoArgs(DeviceIdentifierListTypeDevice deviceInfo, DeviceProperties deviceProperties, int port)
		{
			DeviceInfo = deviceInfo;
			Id = deviceInfo.DeviceId;
			DeviceProperties = deviceProperties;
			Port = port;
		}

		/// <summary>
		/// This overload leaves DeviceInfo and DeviceProperties null.
		/// </summary>
		public DeviceInfoArgs(string id, int port)
		{
			Id = id;
			Port = port;
		}
	 
	public DeviceIdentifierListTypeDevice DeviceInfo { get; private set; }

		public DeviceProperties DeviceProperties { get; private set; }

		public string Id { get; private set; }

		public int Port { get; private set; }
	}
}
