/*
 * Wraps the native device library's exported functions as protected methods for subclasses, and
 * turns every nonzero return code into a BioBaseError, apart from the few codes noted where they
 * are accepted. String arguments are passed to the library as byte arrays built by
 * Unicode.StringUniToBytes. XML results come back as pointers to UTF-16 text; each is copied into
 * a managed string, deserialized by BioBSerializer into a BioBase, and then released with
 * BioB_Free. The class holds no state besides the library name, so it enforces no call order of
 * its own; callback delegates declared here are handed to the library through
 * BBRegisterDeviceCallback.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using VendorDeviceManager;
using BioBXml;
using System.Diagnostics;

namespace BioBImpl
{
	public class LseBioBaseInterop
	{
		//DLL Import
		private const string dllName = "lscanessentialsbiobase";
        [DllImport(dllName, CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int BioB_Open();
        [DllImport(dllName, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int BioB_Close();
        [DllImport(dllName, CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int BioB_GetAPIProperties(ref System.IntPtr WcXml);
        [DllImport(dllName, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int BioB_GetDeviceCount(ref int pdevices);
        [DllImport(dllName, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int BioB_GetDevicesInfo(ref System.IntPtr WcXml);
        [DllImport(dllName, CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int BioB_OpenDevice(byte[] pwDevID, [MarshalAs(UnmanagedType.Bool)] bool reset);
        [DllImport(dllName, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int BioB_CloseDevice(byte[] pwDevID, [MarshalAs(UnmanagedType.Bool)] bool sendToStandby);
        [DllImport(dllName, CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int BioB_RegisterDeviceCallback(byte[] pwDevID, System.IntPtr ptrContext, BioBEvents Event, System.IntPtr callback);
        [DllImport(dllName, CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int BioB_GetProperties(byte[] pwDevID, ref System.IntPtr WcXml);
        [DllImport(dllName, CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int BioB_SetProperties(byte[] pwDevID, string InXml);
        [DllImport(dllName, CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int BioB_GetProperty(byte[] pwDevID, byte[] pwPropertyName, ref System.IntPtr pptrWval);
        [DllImport(dllName, CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int BioB_SetProperty(byte[] pwDevID, byte[] pwPropertyName, byte[] ptrWval);
        [DllImport(dllName, CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int BioB_CancelAcquisition(byte[] pwDevID);
        [DllImport(dllName, CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int BioB_BeginAcquisitionProcess(byte[] pwDevID, BioBPositionTypes PosType, BioBImpressionTypes ImpType);
        [DllImport(dllName, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int BioB_RequestAcquisitionOverride(byte[] pwDevID);
        [DllImport(dllName, CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int BioB_SetVisualizationWindow(byte[] pwDevID, IntPtr window, byte[]  pwBioBWindowModalType, BioBOsType os);
        [DllImport(dllName, CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int BioB_RenderGraphics(byte[] pwDevID, byte[] InXml);
        [DllImport(dllName, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int BioB_Free(IntPtr pString);
        [DllImport(dllName, CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int BioB_IsDeviceAcquiring(byte[] pwDevID, [MarshalAs(UnmanagedType.Bool)] ref bool bLive);
        [DllImport(dllName, CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int BioB_IsDeviceOpened(byte[] pwDevID, [MarshalAs(UnmanagedType.Bool)] ref bool bOpen);
        [DllImport(dllName, CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int BioB_IsDeviceReady(byte[] pwDevID, [MarshalAs(UnmanagedType.Bool)] ref bool bReady);
        [DllImport(dllName, CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int BioB_SetOutputData(byte[] pwDevID, BioBSetOutputData Data);
        [DllImport(dllName, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int BioB_AdjustAcquisitionProcess(byte[] pwDevID, byte[] type, byte[] value);
		
		//BioB API functions
		protected void BBOpen()
		{
			int e = BioB_Open();
			if (e != 0)
				throw new BioBaseError(e);
		}
		
		protected void BBClose()
		{
			int e = BioB_Close();
			if (e != 0)
				throw new BioBaseError(e);
		}
		
		/// <summary>
		/// Replaces the caller's bb with a fresh object deserialized from the library's XML. The
		/// text is copied into a managed string before BioB_Free runs, so the object does not
		/// depend on native memory afterwards.
		/// </summary>
		protected void BBGetApiProperties(ref BioBase bb)
		{
			IntPtr pws = IntPtr.Zero;
			int e = BioB_GetAPIProperties(ref pws);
			if (e != 0)
				throw new BioBaseError(e);
			else
			{
				BioBSerializer bbs = new BioBSerializer();
				bb = (BioBase)bbs.Deserialize(Unicode.PtrToStringUni(pws));
            }
            e = BioB_Free(pws);
            if (e != 0)
                throw new BioBaseError(e);
		}
		
		/// <summary>
		/// The native call writes the count straight into the caller's variable through the ref.
		/// </summary>
		protected void BBGetDeviceCount(ref int pdevices)
		{
			int e = BioB_GetDeviceCount(ref pdevices);
			if (e != 0)
				throw new BioBaseError(e);
		}
		
		/// <summary>
		/// Works like BBGetApiProperties but fetches the device list XML instead: copy,
		/// deserialize, then free.
		/// </summary>
		protected void BBGetDevicesInfo(ref BioBase bb)
		{
			IntPtr pws = IntPtr.Zero;
			int e = BioB_GetDevicesInfo(ref pws);
			if (e != 0)
				throw new BioBaseError(e);
			else
			{
				BioBSerializer bbs = new BioBSerializer();
				bb = (BioBase)bbs.Deserialize(Unicode.PtrToStringUni(pws));
            }
            e = BioB_Free(pws);
            if (e != 0)
                throw new BioBaseError(e);
		}
		
		/// <summary>
		/// The reset flag is passed through unchanged; the accepted return codes are decided by the
		/// switch below.
		/// </summary>
		protected void BBOpenDevice(string pwDevId, bool reset)
		{
			int e = BioB_OpenDevice(Unicode.StringUniToBytes(pwDevId), reset);
            switch (e)
            {
                case (int)BioBErrorCodes.BIOB_SUCCESS:
                // A device that is already open also counts as a successful open. Any other
                // nonzero code throws.
                case (int)BioBErrorCodes.BIOB_DEVICE_ALREADY_OPENED:
                    break;
                default:
                    throw new BioBaseError(e);
            }
		}
		
		/// <summary>
		/// sendToStandby is passed through as a BOOL, and any nonzero code throws.
		/// </summary>
		protected void BBCloseDevice(string pwDevId, bool sendToStandby)
		{
			int e = BioB_CloseDevice(Unicode.StringUniToBytes(pwDevId), sendToStandby);
			if (e != 0)
				throw new BioBaseError(e);
		}
		
        /// <summary>
        /// These delegate types describe the native callback signatures. An instance of one is
        /// passed as a Delegate to BBRegisterDeviceCallback.
        /// </summary>
        protected delegate void BClbkPreview(System.IntPtr pwDevId,
			System.IntPtr pContext,
			System.IntPtr pdata);

        protected delegate void BClbkUserInput(System.IntPtr pwDevId,
			System.IntPtr pContext,
			System.IntPtr pressedKeys);

        protected delegate void BClbkUserOutput(System.IntPtr pwDevId,
			System.IntPtr pContext,
			System.IntPtr pdata);

        protected delegate void BClbkInitProgress(System.IntPtr pwDevId,
			System.IntPtr pContext,
			int scantype,
			float progressValue);

        protected delegate void BClbkConnect(System.IntPtr pwDevId,
			System.IntPtr pContext,
			System.IntPtr pReserved);

        /// <summary>
        /// Unlike the other callbacks, this one receives a count rather than a device id pointer.
        /// </summary>
        protected delegate void BClbkDeviceCount(int deviceCount,
            System.IntPtr pContext);

        protected delegate void BClbkDisconnect(System.IntPtr pwDevId,
            System.IntPtr pContext,
            System.IntPtr pReserved);

        protected delegate void BClbkDataAvailable(System.IntPtr pwDevId,
			System.IntPtr pContext,
			int dataStatus,
			System.IntPtr pdata,
			int detectedObjects);

        protected delegate void BClbkObjectQuality(System.IntPtr pwDevId,
			System.IntPtr pContext,
			System.IntPtr pQualStateArray,
			int qualStateCount);

        protected delegate void BClbkObjectCount(System.IntPtr pwDevId,
			System.IntPtr pContext,
			BioBObjectCountState objectCountState);

        protected delegate void BClbkDetectObject(System.IntPtr pwDevId,
			System.IntPtr pContext,
			BioBDeviceDectionAreaState state);

        protected delegate void BClbkAcquisitionStart(System.IntPtr pwDevId,
			System.IntPtr pContext,
			System.IntPtr pReserved);

        protected delegate void BClbkAcquisitionComplete(System.IntPtr pwDevId,
			System.IntPtr pContext,
			System.IntPtr pReserved);

        protected void BBRegisterDeviceCallback(string pwDevId, BioBEvents evt, Delegate callback)
		{
			// GetFunctionPointerForDelegate does not keep the delegate alive. The caller must hold
			// a reference to it for as long as the library may call back, or the garbage collector
			// can reclaim it.
			IntPtr pCallback = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(callback);
			// The context argument is always IntPtr.Zero, so no per-registration state is given to
			// the library.
			int e = BioB_RegisterDeviceCallback(Unicode.StringUniToBytes(pwDevId),
				System.IntPtr.Zero,
				evt,
				pCallback);
			if (e != 0)
				throw new BioBaseError(e);
		}
		
		protected void BBGetProperties(string pwDevId, ref DeviceProperties properties)
		{
            // The caller's collection is replaced before the native call. If the call throws, the
            // caller is left holding an empty DeviceProperties.
            properties = new DeviceProperties();
			IntPtr pws = IntPtr.Zero;
			int e = BioB_GetProperties(Unicode.StringUniToBytes(pwDevId), ref pws);
			if (e != 0)
				throw new BioBaseError(e);
			else
			{
				BioBSerializer bbs = new BioBSerializer();
				BioBase bb = (BioBase)bbs.Deserialize(Unicode.PtrToStringUni(pws));
				// Each child element of DeviceProperties becomes one entry, keyed by the element
				// name, with its text trimmed of spaces, tabs and line breaks. For example, an
				// element X whose text is newline, two spaces, "5", newline is stored as X mapped
				// to "5".
				foreach(System.Xml.XmlElement element in bb.DeviceProperties.Any)
                    properties.Add(element.Name, element.InnerText.Trim(' ', '\r', '\n', '\t'));
            }
            e = BioB_Free(pws);
            if (e != 0)
                throw new BioBaseError(e);
		}
		
		protected void BBSetProperties(string pwDevId, string inXml)
		{
            // Always throws without calling the native BioB_SetProperties.
            throw new NotSupportedException();
		}
		
		protected void BBGetProperty(string pwDevId, string pwPropertyName, ref string pptrWval)
		{
			IntPtr pws = IntPtr.Zero;
			int e = BioB_GetProperty(Unicode.StringUniToBytes(pwDevId), Unicode.StringUniToBytes(pwPropertyName), ref pws);
            // The output string is read before the error check, so pptrWval is filled even when
            // the call then throws. As with the XML getters, the library's string is freed once it
            // has been copied.
            pptrWval = Unicode.PtrToStringUni(pws);
			if (e != 0)
				throw new BioBaseError(e);
            e = BioB_Free(pws);
            if (e != 0)
                throw new BioBaseError(e);
		}
		
		protected void BBSetProperty(string pwDevId, string pwPropertyName, string ptrWval)
		{
			// Device id, property name and value are each converted to their own byte array for
			// the call.
			int e = BioB_SetProperty(Unicode.StringUniToBytes(pwDevId), Unicode.StringUniToBytes(pwPropertyName), Unicode.StringUniToBytes(ptrWval));
			if (e != 0)
				throw new BioBaseError(e);
		}
		
		protected void BBCancelAcquisition(string pwDevId)
		{
            int e = BioB_CancelAcquisition(Unicode.StringUniToBytes(pwDevId));
            if (e != 0)
                throw new BioBaseError(e);
		}
		
		/// <summary>
		/// The position and impression enums are passed by value as the native call expects.
		/// </summary>
		protected void BBBeginAcquisitionProcess(string pwDevId, BioBPositionTypes posType, BioBImpressionTypes impType)
		{
			int e = BioB_BeginAcquisitionProcess(Unicode.StringUniToBytes(pwDevId), posType, impType);
			if(e != 0)
				throw new BioBaseError(e);
		}
		
		protected void BBRequestAcquisitionOverride(string pwDevId)
		{
            int e = BioB_RequestAcquisitionOverride(Unicode.StringUniToBytes(pwDevId));
            if (e != 0)
                throw new BioBaseError(e);
		}
		
		/// <summary>
		/// The window handle is passed as given. The modal type string is converted to bytes, and
		/// os selects the platform enum.
		/// </summary>
		protected void BBSetVisualizationWindow(string pwDevId, IntPtr window, string pwBioBWindowModalType, BioBOsType os)
		{
			int e = BioB_SetVisualizationWindow(Unicode.StringUniToBytes(pwDevId), window, Unicode.StringUniToBytes(pwBioBWindowModalType), os);
			if (e != 0)
				throw new BioBaseError(e);
		}
		
		/// <summary>
		/// The XML is sent as a byte array from StringUniToBytes, not as a marshalled string.
		/// </summary>
		protected void BBRenderGraphics(string pwDevId, string inXml)
		{
			int e = BioB_RenderGraphics(Unicode.StringUniToBytes(pwDevId), Unicode.StringUniToBytes(inXml));
			if (e != 0)
				throw new BioBaseError(e);
		}
		
		/// <summary>
		/// Lets subclasses release any library-allocated pointer they obtained themselves, with the
		/// same error rule as the other wrappers.
		/// </summary>
		protected void BBFree(IntPtr pString)
		{
            int e = BioB_Free(pString);
            if (e != 0)
                throw new BioBaseError(e);
		}
		
		protected void BBIsDeviceAcquiring(string pwDevId, ref bool bLive)
		{
			// The flag starts at false before the native call fills it through the ref; a nonzero
			// code throws.
			bLive = false;
            int e = BioB_IsDeviceAcquiring(Unicode.StringUniToBytes(pwDevId), ref bLive);
            if (e != 0)
                throw new BioBaseError(e);
		}
		
		protected void BBIsDeviceOpened(string pwDevId, ref bool bOpen)
		{
			// Same pattern as BBIsDeviceAcquiring: start the flag at false, let the native call
			// fill it, throw on a nonzero code.
			bOpen = false;
            int e = BioB_IsDeviceOpened(Unicode.StringUniToBytes(pwDevId), ref bOpen);
            if (e != 0)
                throw new BioBaseError(e);
		}
		
		protected void BBIsDeviceReady(string pwDevId, ref bool bReady)
		{
			// Same pattern again, this time for the ready flag.
			bReady = false;
            int e = BioB_IsDeviceReady(Unicode.StringUniToBytes(pwDevId), ref bReady);
            if (e != 0)
                throw new BioBaseError(e);
		}
		
		protected void BBSetOutputData(string pwDevId, BioBSetOutputData data)
		{
            int e = BioB_SetOutputData(Unicode.StringUniToBytes(pwDevId), data);
            // A return of -117 is accepted like 0; every other nonzero code throws.
            if (e != 0 && e != -117)
                throw new BioBaseError(e);
		}

        /// <summary>
        /// Serializes bb to XML and sends it in the BIOB_OUT_XML format. Library errors are traced
        /// rather than thrown, so callers of this overload never receive a BioBaseError from it.
        /// </summary>
        protected void BBSetOutputData(string pwDevId, BioBase bb)
        {
            BioBSerializer bbs = new BioBSerializer();
            string config = bbs.Serialize(bb);
            BioBSetOutputData data = new BioBSetOutputData();
            // The XML goes out as single-byte text, so BufferSize, the count of its characters, is
            // also the count of its bytes.
            data.Buffer = Marshal.StringToHGlobalAnsi(config);
            data.BufferSize = config.Length;
            data.FormatType = BioBOutputDataFormat.BIOB_OUT_XML;
            // No extension structure or structure name accompanies the XML, and the transaction id
            // is fixed at 0.
            data.pExtStruct = IntPtr.Zero;
            data.pStructName = IntPtr.Zero;
            data.TransactionID = 0;
            try
            {
                BBSetOutputData(pwDevId, data);
            }
            catch (BioBaseError e)
            {
                // Only the message is written to trace output, and execution continues to the free
                // below.
                Trace.WriteLine(e.Message);
            }
            // Frees the buffer from StringToHGlobalAnsi after the call. Any BioBaseError raised
            // inside is caught and traced above, so this line is reached for those errors. Any
            // other exception skips it and the buffer stays allocated.
            Marshal.FreeHGlobal(data.Buffer);
        }
		
		/// <summary>
		/// Type and value are both sent as byte-array strings. The library interprets the pair, and
		/// any nonzero code throws.
		/// </summary>
		protected void BBAdjustAcquisitionProcess(string pwDevId, string type, string value)
		{
            int e = BioB_AdjustAcquisitionProcess(Unicode.StringUniToBytes(pwDevId), Unicode.StringUniToBytes(type), Unicode.StringUniToBytes(value));
            if (e != 0)
                throw new BioBaseError(e);
		}
	}
}
