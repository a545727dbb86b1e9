namespace BioBXml
{
    // Define C++ Enums
    #region C++ Enum Definitions

    /// <summary>Enumeration: BioBEvents
    /// The BioBEvents enumeration defines the events used in the callback senarios.
    /// </summary>
    public enum BioBEvents
    {
        /// <summary>
        /// Values are fixed integers passed across the native boundary; do not renumber or reorder.
        /// </summary>
        BIOB_INIT_PROGRESS = 0,
        BIOB_PREVIEW = 1,
        BIOB_OBJECT_QUALITY = 2,		// Only for scanner that support object qualtity
        BIOB_OBJECT_COUNT = 3,			// Only for scanner that support object count 
        BIOB_SCANNER_USERINPUT = 4,		// Only for scanner that support scanner input
        BIOB_SCANNER_USEROUTPUT = 5,	// Only for scanner that support scanner output
        BIOB_ACQUISITION_STARTED = 6,
        BIOB_ACQUISITION_COMPLETED = 7,
        BIOB_DATA_AVAILABLE = 8,
        BIOB_SCANNER_DISCONNECTED = 9,
        /// <summary>
        /// Reserved: keep the value 11 on BIOB_SCANNER_RECONNECT even if this member is dropped.
        /// </summary>
        BIOB_SCANNER_CONNECT = 10,				// Reserved
        BIOB_SCANNER_RECONNECT = 11,
        BIOB_OBJECT_DETECTED = 12,

        /// <summary>
        /// Values 0 to 13 are contiguous; a new event would take the next free number.
        /// </summary>
        BIOB_DEVICE_COUNT = 13,
    }

    /// <summary>Enumeration: BioBDataFormat
    /// The BioBDataFormat enumeration defines the different data-types that can be returned from the data callback function.
    /// </summary> 
    public enum BioBDataFormat
    {
        /// <summary>
        /// These values are read from BioBData.FormatType, so they must match the native numbering.
        /// </summary>
        BIOB_IIR = 0,
        BIOB_FIR = 1,
        BIOB_FACE_IR = 2,

        /// <summary>
        /// 999 sits apart from the real formats so it cannot clash with a new one.
        /// </summary>
        BIOB_FORMAT_NULL = 999,
    }

    /// <summary>Enumeration: BioBOsType
    /// The BioBOsType enumeration defines the different OS Types that are used.
    /// </summary>
    public enum BioBOsType
    {
        BIOB_WIN32OS = 0,
        BIOB_VISTAOS = 1,
        BIOB_LINUXOS = 2,
        BIOB_SOLARISOS = 3,
    }

    /// <summary>Enumeration: BioBOutputDataFormat
    /// The BioBOutputDataFormat enumeration defines the different data-types to be used to send output to the scanner.
    /// </summary> 
    public enum BioBOutputDataFormat
	{
		/// <summary>
		/// Written into BioBSetOutputData.FormatType; the numbers must match the native side.
		/// </summary>
		BIOB_OUT_IIR = 0,
		BIOB_OUT_FIR = 1,
		BIOB_BITMAP_OUT_INFO = 2,
		BIOB_OUT_BMP = 3,
		BIOB_OUT_JPG = 4,
		BIOB_OUT_PNG = 5,
		BIOB_OUT_WAV = 6, 
		BIOB_OUT_XML = 7, 
	}

    /// <summary>Enumeration: BioBObjectQualityState
    /// The BioBObjectQualityState enumeration defines the object quality data that can returned from the data callback function.
    /// </summary>  
    public enum BioBObjectQualityState
	{
		/// <summary>
		/// Zero means nothing is present, so a zeroed value reads as no object rather than a
		/// quality result.
		/// </summary>
		BIOB_OBJECT_NOT_PRESENT = 0,
		BIOB_OBJECT_GOOD = 1,
		BIOB_OBJECT_TOO_LIGHT = 2,
		BIOB_OBJECT_TOO_DARK = 3,
		BIOB_OBJECT_BAD_SHAPE = 4,
		BIOB_OBJECT_POSITION_NOT_OK = 5,
		BIOB_OBJECT_CORE_NOT_PRESENT = 6,
		BIOB_OBJECT_TRACKING_NOT_OK = 7,
		BIOB_OBJECT_POSITION_TOO_HIGH = 8,
		BIOB_OBJECT_POSITION_TOO_LEFT = 9,
		BIOB_OBJECT_POSITION_TOO_RIGHT = 10,
	}

    /// <summary>Enumeration: BioBDeviceDectionAreaState
    /// The BioBDeviceDectionAreaState enumeration defines the detection state values
    /// </summary>  
    public enum BioBDeviceDectionAreaState
	{
		/// <summary>
		/// Zero asks for the area to be cleared; one reports it already clear.
		/// </summary>
		BIOB_CLEAR_OBJECT_FROM_DETECTION_AREA = 0,
		BIOB_DETECTION_AREA_CLEAR = 1,
	}

    /// <summary>Enumeration: BioBObjectCountState
    /// The BioBObjectCountState enumeration defines if the object count is ok or not
    /// </summary>
	public enum BioBObjectCountState
	{
		/// <summary>
		/// Zero means the count is acceptable, so a zeroed value reads as OK.
		/// </summary>
		BIOB_OBJECT_COUNT_OK = 0,
		BIOB_TOO_MANY_OBJECTS = 1,
		BIOB_TOO_FEW_OBJECTS = 2,
	}

    /// <summary>Enumeration: BioBErrorCodes
    /// The BioBErrorCodes enumeration defines the result codes the native calls return.
    /// </summary>
    public enum BioBErrorCodes
    {
        BIOB_SUCCESS = 0,
        BIOB_DEVICE_ALREADY_OPENED = 65538,
    }
    #endregion
}
