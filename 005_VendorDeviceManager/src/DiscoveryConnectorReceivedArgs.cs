/*
 * Event data carrying one discovery message received as text, set once at construction.
 */
using System;

namespace VendorDeviceManager
{
	public class DiscoveryConnectorReceivedArgs : EventArgs
	{	
	 
	public DiscoveryConnectorReceivedArgs(string request)
		{
		Request = request;
        }

    public string Request { get; private set; }
	}
}
