/*
 * Declares the sequential-layout structs that pass data buffers to and from native code, plus the
 * impression and position codes for samples. Sequential layout keeps fields in declaration order
 * in memory, and the IntPtr members are 4 bytes in 32-bit and 8 bytes in 64-bit processes, so
 * offsets differ per platform.
 */
using System;
using System.Runtime.InteropServices;

namespace BioBXml
{
    #region C++ Struct Definitions

    /// <summary>IntPtr is 4 bytes in a 32-bit machine and 8 bytes in a 64-bit machine
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public struct BioBData
	{
		/// <summary>
		/// Points to the data; BufferSize gives its length and FormatType its kind.
		/// </summary>
		public IntPtr Buffer;
		public int BufferSize;
		public BioBDataFormat FormatType;
		/// <summary>
		/// A bool field marshals by default as a 4-byte Win32 BOOL.
		/// </summary>
		public bool IsFinal;
		public IntPtr pExtStruct;
		public IntPtr pStructName;
	}

    /// <summary>IntPtr is 4 bytes in a 32-bit machine and 8 bytes in a 64-bit machine
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public struct BioBSetOutputData
	{
		public IntPtr Buffer;
		public int BufferSize;
		public BioBOutputDataFormat FormatType;
		public IntPtr pExtStruct;
		public IntPtr pStructName;
		public int TransactionID;
	}

    /// <summary>Enumeration: BioBImpressionTypes
    /// The BioBImpressionTypes enumeration defines the block file impression type defines
    /// </summary>
    public enum BioBImpressionTypes
	{
		BIOB_IMPRESSION_UNKNOWN = 0,

        /// <summary>
        /// Shares value 0 with BIOB_IMPRESSION_UNKNOWN, so converting 0 to a name may yield either.
        /// </summary>
        BIOB_FINGERPRINT_UNKNOWN = 0,
        BIOB_FINGERPRINT_ROLL = 1,
        BIOB_FINGERPRINT_FLAT = 2,

		/// <summary>
		/// Iris codes start at 500, apart from the fingerprint codes.
		/// </summary>
		BIOB_IRIS_UNKNOWN = 500,
		BIOB_IRIS_REGULAR = 501,
		BIOB_IRIS_ATADISTANCE = 502,
	}

	/// <summary>
	/// Codes are grouped by modality: fingerprint 1 to 199, iris 500 to 999, face 1000 to 2999,
	/// then each later modality a 1000-wide block up to 10999, with UNKNOWN first and RESERVED
	/// last.
	/// </summary>
	public enum BioBPositionTypes
	{
		// UNKNOWN POSITION
		BIOB_POSITION_UNKNOWN = 0,

		// FINGERPRINT
		BIOB_FINGERPRINT_RIGHT_THUMB = 1,
		BIOB_FINGERPRINT_RIGHT_INDEX = 2,
		BIOB_FINGERPRINT_RIGHT_MIDDLE = 3,
		BIOB_FINGERPRINT_RIGHT_RING = 4,
		BIOB_FINGERPRINT_RIGHT_LITTLE = 5,

		BIOB_FINGERPRINT_LEFT_THUMB = 6,
		BIOB_FINGERPRINT_LEFT_INDEX = 7,
		BIOB_FINGERPRINT_LEFT_MIDDLE = 8,
		BIOB_FINGERPRINT_LEFT_RING = 9,
		BIOB_FINGERPRINT_LEFT_LITTLE = 10,

		/// <summary>
		/// Values 11 and 12 are unused; multi-finger and palm positions start at 13.
		/// </summary>
		BIOB_FINGERPRINT_RIGHT_FOUR_FINGERS = 13,
		BIOB_FINGERPRINT_LEFT_FOUR_FINGERS = 14, 
		BIOB_FINGERPRINT_BOTH_THUMBS = 15, 
		BIOB_FINGERPRINT_TWO_FINGERS = 16, 
		BIOB_FINGERPRINT_RIGHT_FULL_PALM = 17, 
		BIOB_FINGERPRINT_RIGHT_WRITERS_PALM = 18, 
		BIOB_FINGERPRINT_LEFT_FULL_PALM = 19, 
		BIOB_FINGERPRINT_LEFT_WRITERS_PALM = 20,

		BIOB_FINGERPRINT_RIGHT_LOWER_PALM = 21,
		BIOB_FINGERPRINT_RIGHT_UPPER_PALM = 22,
		BIOB_FINGERPRINT_LEFT_LOWER_PALM = 23,
		BIOB_FINGERPRINT_LEFT_UPPER_PALM = 24,

		BIOB_FINGERPRINT_RESERVED = 199,
		BIOB_IRIS_UNKNOWN = 500,
		BIOB_IRIS_LEFT = 501,
		BIOB_IRIS_RIGHT = 502,
		BIOB_IRIS_BOTH = 503,
		BIOB_IRIS_RESERVED = 999,

		BioB_FACE_UNKNOWN = 1000,
		BIOB_FACE_RESERVED = 2999,

		BioB_Ear_UNKNOWN = 3000,
		BIOB_EAR_RESERVED = 3999,

		BioB_FACETHERMO_UNKNOWN = 4000,
		BioB_FACETHERMO_RESERVED = 4999,

		BIOB_HANDTHERMO_UNKNOWN = 5000,
		BIOB_HANDTHERMO_RESERVED = 5999,

		BIOB_HANDVEIN_UNKNOWN = 6000,
		BIOB_HANDVEIN_RESERVED = 6999,

		BIOB_HANDGEOM_UNKNOWN = 7000,
		BIOB_HANDGEOM_RESERVED = 7999,

		BIOB_RETINA_UNKNOWN = 8000,
		BIOB_RETINA_RESERVED = 8999,

		BIOB_SIGNATURE_UNKNOWN = 9000,
		BIOB_SIGNATURE_RESERVED = 9999,

		BIOB_VOICE_UNKNOWN = 10000,
		BIOB_VOICE_RESERVED = 10999
	};
    #endregion
}
