/*
 * Defines the status codes the native SDK calls return: 0 is success, negative values are errors
 * and positive values are warnings and status reports. Each error area has a positive mask member.
 * The area's generic failure is the negated mask, and its specific codes add a small offset to it,
 * so BIOB_DEVICEIO is -0x80 + 1 = -127. Every offset stays below its mask, so no two areas share a
 * value. Warnings start at 0x10000, which is why MobileEssentialsWrapper treats any value of at
 * least BIOB_SUCCESS as a result it may read.
 */
namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// Equivalent to BioBaseError.h
    /// </summary>
    public enum BioBaseError
    {
        /// <summary>
        /// The only code that is neither an error nor a warning; a test written as BIOB_SUCCESS
        /// &lt;= code accepts it together with every warning.
        /// </summary>
        BIOB_SUCCESS = 0,
        /// <summary>
        /// A generic failure outside every area: at -1 it lies between success and
        /// BIOB_GENERAL_FAIL (-32).
        /// </summary>
        BIOB_FAILURE = -1,

        //General sub area
        BIOB_GENERAL_MASK = 0x0020,
        /// <summary>
        /// Written as a literal rather than from the mask, but equal to -BIOB_GENERAL_MASK, that is
        /// -32.
        /// </summary>
        BIOB_GENERAL_FAIL = (-0x0020),
        /// <summary>
        /// -0x20 + 1 = -31; the general codes run up to BIOB_RESOURCE_MISSING at -32 + 13 = -19.
        /// </summary>
        BIOB_INVALID_PARAM_VALUE = (-BIOB_GENERAL_MASK + 0x001),
        BIOB_MEM_ALLOC = (-BIOB_GENERAL_MASK + 0x002),
        BIOB_NOT_SUPPORTED = (-BIOB_GENERAL_MASK + 0x003),
        BIOB_FILE_OPEN = (-BIOB_GENERAL_MASK + 0x004),
        BIOB_FILE_READ = (-BIOB_GENERAL_MASK + 0x005),
        BIOB_RESOURCE_LOCKED = (-BIOB_GENERAL_MASK + 0x006),
        BIOB_NULL_POINTER = (-BIOB_GENERAL_MASK + 0x007),
        BIOB_INVALID_PROPNAME = -BIOB_GENERAL_MASK + 0x008,
        BIOB_INVALID_PROPVALUE = -BIOB_GENERAL_MASK + 0x009,
        BIOB_INVALID_PROPCATEGORY = -BIOB_GENERAL_MASK + 0x00A,
        BIOB_THREAD_CREATION_FAIL = -BIOB_GENERAL_MASK + 0x00B,
        BIOB_DATA_NOT_READY = -BIOB_GENERAL_MASK + 0x00C,
        BIOB_RESOURCE_MISSING = -BIOB_GENERAL_MASK + 0x00D,

        //Visualization
        BIOB_VISUALIZATION_MASK = 0x0040,
        /// <summary>
        /// Visualization has only its generic failure, -64, and no specific codes.
        /// </summary>
        BIOB_VISUALIZATION_FAIL = (-(BIOB_VISUALIZATION_MASK)),

        //Device sub area
        BIOB_DEVICE_MASK = 0x0080,
        /// <summary>
        /// -128; the device codes count up from it to BIOB_DEVICEINCOMPATIBLEWITHOS at -128 + 0x13
        /// = -109.
        /// </summary>
        BIOB_DEVICE_FAIL = (-(BIOB_DEVICE_MASK)),
        BIOB_DEVICEIO = (-BIOB_DEVICE_MASK + 0x0001),
        BIOB_COMNDFAILED = (-BIOB_DEVICE_MASK + 0x0002),
        BIOB_COMNDTIMEOUT = (-BIOB_DEVICE_MASK + 0x0003),
        BIOB_NODEVICE = (-BIOB_DEVICE_MASK + 0x0004),
        BIOB_NOMATCHINGDEV = (-BIOB_DEVICE_MASK + 0x0005),
        BIOB_DEVICEACTIVE = (-BIOB_DEVICE_MASK + 0x0006),
        BIOB_NOTINITIALIZED = (-BIOB_DEVICE_MASK + 0x0007),
        BIOB_DEVICEINITIALED = (-BIOB_DEVICE_MASK + 0x0008),
        BIOB_DEVICEINVALIDSTATE = (-BIOB_DEVICE_MASK + 0x0009),
        BIOB_DEVICEBUSY = (-BIOB_DEVICE_MASK + 0x000A),
        BIOB_NOHWSUPPORT = (-BIOB_DEVICE_MASK + 0x000B),
        BIOB_DEVICEREADPARAM = (-BIOB_DEVICE_MASK + 0x000C),
        BIOB_DEVICEWRITEPARAM = (-BIOB_DEVICE_MASK + 0x000D),
        BIOB_DEVICEINVALIDPARAM = (-BIOB_DEVICE_MASK + 0x000E),
        BIOB_DEVICENOMEMORY = (-BIOB_DEVICE_MASK + 0x000F),
        BIOB_DEVICEWRONGOPERMODE = (-BIOB_DEVICE_MASK + 0x0010),
        BIOB_MULTIDEVICESNOTSUPPORTED = (-BIOB_DEVICE_MASK + 0x0011),
        BIOB_INVALIDLICENSEFILE = (-BIOB_DEVICE_MASK + 0x0012),
        BIOB_DEVICEINCOMPATIBLEWITHOS = (-BIOB_DEVICE_MASK + 0x0013),

        //Acquisition
        BIOB_ACQUISITION_MASK = 0x0100,
        /// <summary>
        /// -256; the acquisition codes run from -255 up to BIOB_CHNLNOCALIBRATIONRECTS at -256 +
        /// 0x19 = -231.
        /// </summary>
        BIOB_ACQUISITION_FAIL = (-(BIOB_ACQUISITION_MASK)),

        BIOB_NOCHANNEL                   = (-BIOB_ACQUISITION_MASK + 0x0001),
        BIOB_NOMATCHINGCHNL              = (-BIOB_ACQUISITION_MASK + 0x0002),
        BIOB_CHNLNOTINITIALIZED          = (-BIOB_ACQUISITION_MASK + 0x0003),
        BIOB_CHNLNOTACTIVE               = (-BIOB_ACQUISITION_MASK + 0x0004),
        BIOB_CHNLBUSY                    = (-BIOB_ACQUISITION_MASK + 0x0005),
        BIOB_CAPTUREINPROGRESS           = (-BIOB_ACQUISITION_MASK + 0x0006),
        BIOB_NOTCAPTURING                = (-BIOB_ACQUISITION_MASK + 0x0007),
        BIOB_CAPTURE                     = (-BIOB_ACQUISITION_MASK + 0x0008),
        BIOB_CAPTURETIMEOUT              = (-BIOB_ACQUISITION_MASK + 0x0009),
        BIOB_STOPCAPTURE                 = (-BIOB_ACQUISITION_MASK + 0x000A),
        BIOB_CAPTUREBUFFERFULL           = (-BIOB_ACQUISITION_MASK + 0x000B),
        BIOB_CHNLALREADYINITIALIZED      = (-BIOB_ACQUISITION_MASK + 0x000C),
        BIOB_CHNLALREADYACTIVE           = (-BIOB_ACQUISITION_MASK + 0x000D),
        BIOB_CHNLINVALIDCAPTUREMODE      = (-BIOB_ACQUISITION_MASK + 0x000E),
        BIOB_CHNLNOSHUTTER               = (-BIOB_ACQUISITION_MASK + 0x000F),
        BIOB_CHNLNOLUT                   = (-BIOB_ACQUISITION_MASK + 0x0010),
        BIOB_CHNLNOCAMERASETTINGS        = (-BIOB_ACQUISITION_MASK + 0x0011),
        BIOB_CHNLNOILLUMINATION          = (-BIOB_ACQUISITION_MASK + 0x0012),
        BIOB_CHNLNOHEATER                = (-BIOB_ACQUISITION_MASK + 0x0013),
        BIOB_CHNLINVALIDIMAGEDATA        = (-BIOB_ACQUISITION_MASK + 0x0014),
        BIOB_CHNLNOSCANTABLE             = (-BIOB_ACQUISITION_MASK + 0x0015),
        BIOB_CHNLINVALIDSCANTABLE        = (-BIOB_ACQUISITION_MASK + 0x0016),
        BIOB_CHNLSCANNERNOTADJUSTED      = (-BIOB_ACQUISITION_MASK + 0x0017),
        BIOB_CHNLNOTSCANNING             = (-BIOB_ACQUISITION_MASK + 0x0018),
        BIOB_CHNLNOCALIBRATIONRECTS      = (-BIOB_ACQUISITION_MASK + 0x0019),

        //Image Processing sub area
        BIOB_IMAGEPROCESSING_MASK = (0x0200),
        /// <summary>
        /// -512; the image processing codes run to BIOB_INCORRECTWIDTH at -503, and the extra
        /// leading zero in 0x00009 does not change that value.
        /// </summary>
        BIOB_IMAGEPROCESSING_FAIL = (-(BIOB_IMAGEPROCESSING_MASK)),
        BIOB_IMGPROCESSING = (-BIOB_IMAGEPROCESSING_MASK + 0x0001),
        BIOB_NOHANDFINGER = (-BIOB_IMAGEPROCESSING_MASK + 0x0002),
        BIOB_ROLLPROC = (-BIOB_IMAGEPROCESSING_MASK + 0x0003),
        BIOB_ROLLTIMEOUT = (-BIOB_IMAGEPROCESSING_MASK + 0x0004), 
        BIOB_ROLLWRONGORIENT = (-BIOB_IMAGEPROCESSING_MASK + 0x0005),
        BIOB_ROLLWRONGBOUNDS = (-BIOB_IMAGEPROCESSING_MASK + 0x0006), 
        BIOB_ROLLWRONGINTERSECT = (-BIOB_IMAGEPROCESSING_MASK + 0x0007),
        BIOB_ROLLMERGEPATHOUTSIDE = (-BIOB_IMAGEPROCESSING_MASK + 0x0008), /* outside defined scanning area */
        BIOB_INCORRECTWIDTH = (-BIOB_IMAGEPROCESSING_MASK + 0x00009),   /* rolls have heights that are too small */

        // Auto capture results
        BIOB_AUTOCAPTURE_MASK = (0x0400),
        /// <summary>
        /// -1024; the auto capture codes run to BIOB_AUTOCAPTURE_DLL_PATH_IS_MISSING at -1014.
        /// </summary>
        BIOB_AUTOCAPTURE_FAIL = (-(BIOB_AUTOCAPTURE_MASK)),
        BIOB_AUTOCAPTURE_NOT_INITIALIZED = -BIOB_AUTOCAPTURE_MASK + 0x0001,
        BIOB_AUTOCAPTURE_IS_INITIALIZED = -BIOB_AUTOCAPTURE_MASK + 0x0002,
        BIOB_AUTOCAPTURE_IMG_NOT_ALLOCATED = -BIOB_AUTOCAPTURE_MASK + 0x0003,
        BIOB_AUTOCAPTURE_SEQ_NOT_ALLOCATED = -BIOB_AUTOCAPTURE_MASK + 0x0004,
        BIOB_AUTOCAPTURE_UNKNOWN_IMAGE_ID = -BIOB_AUTOCAPTURE_MASK + 0x0005,
        BIOB_AUTOCAPTURE_IMAGE_ID_NOT_IN_RANGE = -BIOB_AUTOCAPTURE_MASK + 0x0006,
        BIOB_AUTOCAPTURE_UNKNOWN_FINGER_ID = -BIOB_AUTOCAPTURE_MASK + 0x0007,
        BIOB_AUTOCAPTURE_MAX_IMAGES_IN_QUEUE_IS_UNKNOWN = -BIOB_AUTOCAPTURE_MASK + 0x0008,
        BIOB_AUTOCAPTURE_HANDLE_NOT_AVAILABLE = -BIOB_AUTOCAPTURE_MASK + 0x0009,
        BIOB_AUTOCAPTURE_DLL_PATH_IS_MISSING = -BIOB_AUTOCAPTURE_MASK + 0x000A,

        BIOB_XML_MASK = (0x0800),
        /// <summary>
        /// The XML area writes its values as literals, but they equal -BIOB_XML_MASK plus an
        /// offset, from -2048 to BIOB_XML_GENERAL at -2044.
        /// </summary>
        BIOB_XML_FAIL = (-0x0800),
        BIOB_XML_PARSE_NOHEADER = -0x0800+0x001,
        BIOB_XML_PARSE_FAIL = -0x0800+0x002,
        BIOB_XML_INTEGRITY = -0x0800+0x003,
        BIOB_XML_GENERAL = -0x0800+0x004,

        //Infield test
        BIOB_INFIELDTEST_MASK = (0x1000),
        /// <summary>
        /// -4096; the only specific infield code is -4095.
        /// </summary>
        BIOB_INFIELDTEST_FAIL = (-(0x1000)),
        BIOB_INFIELDTEST_LOADPARMSFAIL = -0x1000 + 0x001,


        //Face Detection 
        BIOB_FACE_DETECTION_MASK = (0x1100),
        /// <summary>
        /// 0x1100 is 4352, so the face detection codes run from -4352 to
        /// BIOB_FACE_DETECTION_NO_DETECTOR at -4349, all below the infield area.
        /// </summary>
        BIOB_FACE_DETECTION_FAIL = (-(0x1100)),
        BIOB_FACE_DETECTION_NO_FACE = -0x1100 + 0x001,
        BIOB_FACE_DETECTION_TOO_MANY_FACES = -0x1100 + 0x002,
        BIOB_FACE_DETECTION_NO_DETECTOR = -0x1100 + 0x003,

        // Warnings results
        BIOB_WARNING_MASK = (0x10000),
        /// <summary>
        /// Warnings are positive. They are written as the literals 0x10001 to 0x10006 here and as
        /// BIOB_WARNING_MASK plus an offset further down, so a test of BIOB_SUCCESS &lt;= code
        /// treats each of them as a usable result.
        /// </summary>
        BIOB_OUTDATED_FIRMWARE = (0x10001),
        BIOB_OPTICS_SURFACE_DIRTY = (0x10002),
        BIOB_ALREADY_INITIALIZED = (0x10003),
        BIOB_NO_OBJECT = (0x10004),
        BIOB_BAD_SCAN = (0x10005), // Bad scan on the platen
        BIOB_NOT_OPENED = (0x10006),

        /// <summary>
        /// 0x10008; the offset carries on the numbering of the literal warnings above it.
        /// </summary>
        BIOB_AUTOCAPTURE_SEGMENTATION = (BIOB_WARNING_MASK + 0x0008),

        BIOB_INFIELD_TEST_WRONG_VER = (BIOB_WARNING_MASK + 0x0009),
        BIOB_INFIELD_TEST_WRONG_DEV = (BIOB_WARNING_MASK + 0x000A),

        BIOB_DEVICE_ALREADY_CLOSED  = (BIOB_WARNING_MASK + 0x000B),
        BIOB_ZERO_DEVICES_DETECTED = (BIOB_WARNING_MASK + 0x000C),

        BIOB_RESERVED				 = (BIOB_WARNING_MASK + 0x000D),

        BIOB_PROPERTIES_ALL_READONLY = (BIOB_WARNING_MASK + 0x000E),
        BIOB_NO_DEVICE_NAME = (BIOB_WARNING_MASK + 0x000F),
        BIOB_NO_SERIAL_NUMBER = (BIOB_WARNING_MASK + 0x0010),
        BIOB_DEVICE_NOT_CONNECTED_SUGGEST_REOPEN = (BIOB_WARNING_MASK + 0x0011),

        // The following are used in callbacks to report status.


        BIOB_ROLL_BASE = (BIOB_WARNING_MASK + 0x100),		//0x10100
		/// <summary>
		/// Roll status codes add single bits to BIOB_ROLL_BASE: 1, 2, 4, 8 and 0x10.
		/// </summary>
		BIOB_ROLL_SHIFTED_HORIZONTALLY = (BIOB_ROLL_BASE + 0x001),	//0x10101
		BIOB_ROLL_SHIFTED_VERTICALLY   = (BIOB_ROLL_BASE + 0x002),	//0x10102
		BIOB_ROLL_LIFTED_TIP           = (BIOB_ROLL_BASE + 0x004),  //0x10104
		BIOB_ROLL_ON_BORDER            = (BIOB_ROLL_BASE + 0x008),//0x10108
		BIOB_ROLL_PAUSED               = (BIOB_ROLL_BASE + 0x010),//0x10110

        /// <summary>
        /// Placed at 0x120 above the warning mask, past the roll range, so it cannot equal any roll
        /// code from 0x101 to 0x110.
        /// </summary>
        BIOB_SPOOF_DETECTED = (BIOB_WARNING_MASK + 0x120), //0x10120


        /// <summary>
        /// Follows BIOB_SPOOF_DETECTED; being positive, it passes a BIOB_SUCCESS &lt;= code test
        /// like any warning.
        /// </summary>
        BIOB_NO_CAPTURE_ACTIVE = (BIOB_WARNING_MASK + 0x121), //0x10121
    }
}
