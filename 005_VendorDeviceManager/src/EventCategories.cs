/*
 * Bit flags for event kinds, combined into DeviceConnector's byte EventMask.
 */
using System;

namespace VendorDeviceManager
{
	[Flags]
	public enum EventCategories : int
	{
		None = 0,
		Complete = 1,
		Detection	= 2,
		Feedback	= 4,
		Overlay	= 8
	}
}
