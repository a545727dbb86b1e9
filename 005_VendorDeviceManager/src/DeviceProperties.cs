/*
 * Holds a device's settings as a serializable string-to-string map keyed by the constant names
 * below, and reads a few of them as typed values. Flag reads treat a missing key, or any value
 * other than a case-insensitive TRUE, as false. The resolution read parses the stored text as an
 * integer and yields 0 when the key is absent.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Globalization;
using BioBXml;

namespace VendorDeviceManager
{
	/// <summary>
	/// Dictionary implements ISerializable, so this attribute and the protected constructor below
	/// are both needed for a DeviceProperties to round-trip through binary serialization.
	/// </summary>
	[Serializable]
	public class DeviceProperties : Dictionary<string, string>
	{
		public DeviceProperties()
		{
		}

		/// <summary>
		/// Hands the serialized entries to Dictionary, which rebuilds them on deserialization;
		/// without this constructor, deserializing a DeviceProperties fails.
		/// </summary>
		protected DeviceProperties(SerializationInfo info, StreamingContext context): base(info, context)
		{
		}

		/// <summary> This property defines whether the selected device support AutoCapture </summary>
		public bool AutoCaptureSupported
		{
			get
			{
				// Checking ContainsKey first avoids the KeyNotFoundException that the indexer
				// throws for an absent key.
				if(ContainsKey(DeviceProperties.DEVICE_AUTOCAPTURE_SUPPORTED))
				{
					// Comparing the invariant upper-case form accepts True, true and TRUE alike,
					// while a value such as 1 or yes reads as false.
					if(this[DeviceProperties.DEVICE_AUTOCAPTURE_SUPPORTED].ToUpper(CultureInfo.InvariantCulture) == "TRUE")
						return true;
				}

				return false;
			}
		}

		/// <summary> This property defines whether the selected device has AutoCapture Enabled </summary>
		public bool AutoCaptureEnabled
		{
			get
			{
				// Same rule as AutoCaptureSupported, applied to the AUTOCAPTURE_ON entry: a stored
				// false and an absent key both give false.
				if(ContainsKey(DeviceProperties.AUTOCAPTURE_ON))
				{
					if(this[DeviceProperties.AUTOCAPTURE_ON].ToUpper(CultureInfo.InvariantCulture) == "TRUE")
						return true;
				}

				return false;
			}
		}

		/// <summary> This property gets the current image resolution.
		/// </summary>
		public int ImageResolution
		{
			get
			{
				// Parsed with the invariant culture, so a stored 500 returns 500, while
				// non-numeric or out-of-range text throws FormatException or OverflowException
				// instead of falling back to 0.
				if(ContainsKey(DeviceProperties.IMAGE_RESOLUTION))
					return int.Parse(this[DeviceProperties.IMAGE_RESOLUTION], CultureInfo.InvariantCulture);

				// Zero means no resolution entry, and it cannot be told apart from a stored value
				// of 0.
				return 0;
			}
		}

		/// <summary>
		/// Each constant's text equals its own name. The default comparer is case-sensitive, so
		/// stored keys must match these spellings exactly for lookups to succeed.
		/// </summary>
		public const string DEVICE_NAME = "DEVICE_NAME";
		public const string DEVICE_SERIAL_NUMBER = "DEVICE_SERIAL_NUMBER";
		public const string DEVICE_INTERFACE_TYPE = "DEVICE_INTERFACE_TYPE";
		/// <summary>
		/// The key that ImageResolution parses.
		/// </summary>
		public const string IMAGE_RESOLUTION = "IMAGE_RESOLUTION";
		public const string DEVICE_AVAILABLE_IMAGE_RESOLUTIONS = "DEVICE_AVAILABLE_IMAGE_RESOLUTIONS";
		public const string AUTOCAPTURE_ALLOW_OBJECT_ON_BORDER = "AUTOCAPTURE_ALLOW_OBJECT_ON_BORDER";
		public const string AUTOCAPTURE_NUM_RQD_OBJECTS = "AUTOCAPTURE_NUM_RQD_OBJECTS";
		/// <summary>
		/// The key that AutoCaptureEnabled reads.
		/// </summary>
		public const string AUTOCAPTURE_ON = "AUTOCAPTURE_ON";
		public const string AUTOCAPTURE_OVERRIDE_ON = "AUTOCAPTURE_OVERRIDE_ON";
		public const string AUTOCAPTURE_OVERRIDE_MODE = "AUTOCAPTURE_OVERRIDE_MODE";
		public const string AUTOCAPTURE_OVERRIDE_TIME = "AUTOCAPTURE_OVERRIDE_TIME";
		public const string AUTOCAPTURE_PROFILE = "AUTOCAPTURE_PROFILE";
		public const string AUTOCAPTURE_TRACKING_TIME = "AUTOCAPTURE_TRACKING_TIME";
		public const string AUTOCONTRAST_ON = "AUTOCONTRAST_ON";
		public const string AUTOCONTRAST_WAIT_TIME = "AUTOCONTRAST_WAIT_TIME";
		public const string BACKGROUND_STREAMING = "BACKGROUND_STREAMING";
		/// <summary>
		/// The key that AutoCaptureSupported reads.
		/// </summary>
		public const string DEVICE_AUTOCAPTURE_SUPPORTED = "DEVICE_AUTOCAPTURE_SUPPORTED";
		public const string DEVICE_AUTO_ADJUSTMENT = "DEVICE_AUTO_ADJUSTMENT";
		public const string DEVICE_AVAILABLE_IMPRESSION_TYPES = "DEVICE_AVAILABLE_IMPRESSION_TYPES";
		public const string DEVICE_AVAILABLE_KEYS = "DEVICE_AVAILABLE_KEYS";
		public const string DEVICE_AVAILABLE_LEDS = "DEVICE_AVAILABLE_LEDS";
		public const string DEVICE_AVAILABLE_POSITION_TYPES = "DEVICE_AVAILABLE_POSITION_TYPES";
		public const string DEVICE_BEEPER_TYPE = "DEVICE_BEEPER_TYPE";
		public const string DEVICE_CERTIFICATION_LEVEL = "DEVICE_CERTIFICATION_LEVEL";
		public const string DEVICE_CONTRAST_VALUE = "DEVICE_CONTRAST_VALUE";
		public const string DEVICE_FINGERPRINT_ROLLING_SUPPORTED = "DEVICE_FINGERPRINT_ROLLING_SUPPORTED";
		public const string DEVICE_FIRMWARE = "DEVICE_FIRMWARE";
		public const string DEVICE_HEATER_BOOST_MODE = "DEVICE_HEATER_BOOST_MODE";
		public const string DEVICE_INFIELD_TEST_SUPPORTED = "DEVICE_INFIELD_TEST_SUPPORTED";
		public const string DEVICE_KEYPAD_TYPE = "DEVICE_KEYPAD_TYPE";
		public const string DEVICE_LED_TYPE = "DEVICE_LED_TYPE";
		public const string DEVICE_MAX_CONTRAST_VALUE = "DEVICE_MAX_CONTRAST_VALUE";
		public const string DEVICE_POWER_ON_TIME = "DEVICE_POWER_ON_TIME";
		public const string DEVICE_PREVIEW_IMAGES_SUPPORTED = "DEVICE_PREVIEW_IMAGES_SUPPORTED";
		public const string DEVICE_PRODUCTION_DATE = "DEVICE_PRODUCTION_DATE";
		public const string DEVICE_RESETS = "DEVICE_RESETS";
		public const string DEVICE_REVISION_NUMBER = "DEVICE_REVISION_NUMBER";
		public const string DEVICE_SERVICE_DATE = "DEVICE_SERVICE_DATE";
		public const string DEVICE_SILICONE_PAD = "DEVICE_SILICONE_PAD";
		public const string DEVICE_SPOOF_DETECTION_CONFIDENCE_LEVEL = "DEVICE_SPOOF_DETECTION_CONFIDENCE_LEVEL";
		public const string DEVICE_SPOOF_DETECTION_SUPPORTED = "DEVICE_SPOOF_DETECTION_SUPPORTED";
		public const string DEVICE_STANDBY_TIME = "DEVICE_STANDBY_TIME";
		public const string ENCODING_FORMAT = "ENCODING_FORMAT";
		public const string IBIA_DEVICE_ID = "IBIA_DEVICE_ID";
		public const string IBIA_VENDOR_ID = "IBIA_VENDOR_ID";
		public const string IBIA_VERSION = "IBIA_VERSION";
		public const string IMAGE_ACQUISITIONS = "IMAGE_ACQUISITIONS";
		public const string ROLL_ALLOW_RESTART = "ROLL_ALLOW_RESTART";
		public const string ROLL_MIN_DISTANCE = "ROLL_MIN_DISTANCE";
		public const string ROLL_MIN_WIDTH = "ROLL_MIN_WIDTH";
		public const string ROLL_PROFILE = "ROLL_PROFILE";
		public const string ROLL_START_DISTANCE = "ROLL_START_DISTANCE";
		public const string ROLL_TIMEOUT_LIFT = "ROLL_TIMEOUT_LIFT";
		public const string SPOOF_DETECTION_ON = "SPOOF_DETECTION_ON";
		public const string VISUALIZATION_BK_COLOR = "VISUALIZATION_BK_COLOR";
		public const string VISUALIZATION_FULLIMAGE_ON = "VISUALIZATION_FULLIMAGE_ON";
		public const string VISUALIZATION_MODE = "VISUALIZATION_MODE";
	}
}
