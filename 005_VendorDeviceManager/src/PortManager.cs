using System;
using System.Threading;

namespace VendorDeviceManager
{
	/// <summary>
	/// Gives out ports in three blocks that each wrap around: device ports from base to base+9,
	/// video from base+10 to base+19, data from base+20 to base+99.
	/// </summary>
	public class PortManager
	{
		private ReaderWriterLock _lock;
		private int _deviceBase = 0;
		private int _videoBase = 0;
		private int _dataBase = 0;

		private int _devicePort = 0;
		private int _videoPort = 0;
		private int _dataPort = 0;

		public PortManager(int portBase)
		{
			_lock = new ReaderWriterLock();
			// A base outside 1025 to 89999 leaves every counter at 0, so every port given out is
			// 0.
			if (portBase > 1024 && portBase < 90000)
			{
				_deviceBase = _devicePort = portBase;
				_videoBase = _videoPort = portBase + 10;
				_dataBase = _dataPort = portBase + 20;
			}
		}

		/// <summary>
		/// This method defines and returns the Device port number.
		/// </summary>
        /// <exception cref="ApplicationException">Thrown when the Reader/Writer lock request times out. </exception>
		public int NextDevicePort
		{
			get
			{
				// If the lock is not gained within 1000 ms, ApplicationException is thrown and no
				// port is taken.
				_lock.AcquireWriterLock(1000);
				int port = _devicePort++;
				// Wraps after 10 ports; with base 5000 the device ports run 5000 to 5009 and then
				// 5000 again.
				if((_devicePort - _deviceBase) >= 10)
				{
					_devicePort = _deviceBase;
				}
				_lock.ReleaseWriterLock();

				return port;
			}
		}

		/// <summary>
		/// This method defines and returns the Video port number.
		/// </summary>
        /// <exception cref="ApplicationException">Thrown when the Reader/Writer lock request times out. </exception>
		public int NextVideoPort
		{
			get
			{
				_lock.AcquireWriterLock(1000);
				int port = _videoPort++;
				if((_videoPort - _videoBase) >= 10)
				{
					_videoPort = _videoBase;
				}
				_lock.ReleaseWriterLock();

				return port;
			}
		}

		/// <summary>
		/// This method defines and returns the Data port number.
		/// </summary>
        /// <exception cref="ApplicationException">Thrown when the Reader/Writer lock request times out. </exception>
		public int NextDataPort
		{
			get
			{
				_lock.AcquireWriterLock(1000);
                int port = _dataPort++;
                // Data ports wrap after 80; with base 5000 they run 5020 to 5099.
                if ((_dataPort - _dataBase) >= 80)
                {
					_dataPort = _dataBase;
				}
				_lock.ReleaseWriterLock();

				return port;
			}
		}
	}
}
