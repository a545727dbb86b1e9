/*
 * Binds the same BioB_ function set to LScanEssentialsBioBase.dll, so a second native library can
 * be driven through matching static methods. The signatures mirror the bba_iscan.dll declarations,
 * except that BioB_OpenDevice and BioB_CloseDevice each take one extra bool. Every import reports
 * its outcome through the returned BioBaseError. Strings go out as UTF-16, and XML or property
 * values come back as native pointers that the caller must read itself. Callback registration is
 * overloaded by delegate type onto one native export.
 */
using System;
using System.Runtime.InteropServices;

namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// A private wrapper class for the native methods exported by the LSCAN BioBase
    /// </summary>
    internal class BioBaseLseUnsafeMethods
    {
        /// <summary>
        /// All members are static, and the private constructor keeps the class from being
        /// instantiated.
        /// </summary>
        private BioBaseLseUnsafeMethods()
        {
        }

        #region General
        /// <summary>
        /// LScanEssentialsBioBase.dll is located lazily, on the first call made through this class.
        /// If the library or an export is absent, that call throws DllNotFoundException or
        /// EntryPointNotFoundException instead of returning an error code.
        /// </summary>
        [DllImport("LScanEssentialsBioBase.dll", EntryPoint = "BioB_Open")]
        internal static extern BioBaseError BioB_Open();

        [DllImport("LScanEssentialsBioBase.dll", EntryPoint = "BioB_Close")]
        internal static extern BioBaseError BioB_Close();

        /// <summary>
        /// The returned pointer is left raw. Decoding it, and handling a zero value, is the
        /// caller's job.
        /// </summary>
        [DllImport("LScanEssentialsBioBase.dll", EntryPoint = "BioB_GetAPIProperties")]
        internal static extern BioBaseError BioB_GetAPIProperties(out IntPtr xml);
        #endregion

        #region Device Setup
        /// <summary>
        /// Because the count is ref, the caller's starting value travels to native code before the
        /// result is written back, so initialise it first.
        /// </summary>
        [DllImport("LScanEssentialsBioBase.dll", EntryPoint = "BioB_GetDeviceCount")]
        internal static extern BioBaseError BioB_GetDeviceCount(ref Int32 deviceCount);

        [DllImport("LScanEssentialsBioBase.dll", EntryPoint = "BioB_GetDevicesInfo")]
        internal static extern BioBaseError BioB_GetDevicesInfo(out IntPtr xml);

        /// <summary>
        /// reset has no MarshalAs attribute, so the P/Invoke default sends it as a 4-byte Win32
        /// BOOL (0 or 1). The bba_iscan.dll import has no such flag, so a caller cannot use one
        /// argument list for both libraries.
        /// </summary>
        [DllImport("LScanEssentialsBioBase.dll", EntryPoint = "BioB_OpenDevice")]
        internal static extern BioBaseError BioB_OpenDevice([MarshalAs(UnmanagedType.LPWStr)] String deviceId, bool reset); 

        /// <summary>
        /// sendToStandby is marshaled the same way as reset, as a 4-byte BOOL placed after the id
        /// pointer.
        /// </summary>
        [DllImport("LScanEssentialsBioBase.dll", EntryPoint = "BioB_CloseDevice")]
        internal static extern BioBaseError BioB_CloseDevice([MarshalAs(UnmanagedType.LPWStr)] String deviceId, bool sendToStandby);

        #region DeviceCallback
        /// <summary>
        /// The ten overloads starting here share one export and are told apart only by delegate
        /// type. Each delegate becomes a native function pointer that is valid only while the
        /// managed delegate is reachable. If the native side stores the pointer for later events,
        /// the caller must keep the delegate referenced until it is no longer registered, or the
        /// garbage collector may collect it.
        /// </summary>
        [DllImport("LScanEssentialsBioBase.dll", EntryPoint = "BioB_RegisterDeviceCallback")]
        internal static extern BioBaseError BioB_RegisterDeviceCallback(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            IntPtr context,
            BioBaseEvent eventType,
            BioDevice.PreviewCallback callback);

        [DllImport("LScanEssentialsBioBase.dll", EntryPoint = "BioB_RegisterDeviceCallback")]
        internal static extern BioBaseError BioB_RegisterDeviceCallback(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            IntPtr context,
            BioBaseEvent eventType,
            BioDevice.InitProgressCallback callback);

        [DllImport("LScanEssentialsBioBase.dll", EntryPoint = "BioB_RegisterDeviceCallback")]
        internal static extern BioBaseError BioB_RegisterDeviceCallback(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            IntPtr context,
            BioBaseEvent eventType,
            BioDevice.BioBaseCallback callback);

        [DllImport("LScanEssentialsBioBase.dll", EntryPoint = "BioB_RegisterDeviceCallback")]
        internal static extern BioBaseError BioB_RegisterDeviceCallback(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            IntPtr context,
            BioBaseEvent eventType,
            BioDevice.DataAvailableCallback callback);

        [DllImport("LScanEssentialsBioBase.dll", EntryPoint = "BioB_RegisterDeviceCallback")]
        internal static extern BioBaseError BioB_RegisterDeviceCallback(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            IntPtr context,
            BioBaseEvent eventType,
            BioDevice.ObjectQualityCallback callback);

        [DllImport("LScanEssentialsBioBase.dll", EntryPoint = "BioB_RegisterDeviceCallback")]
        internal static extern BioBaseError BioB_RegisterDeviceCallback(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            IntPtr context,
            BioBaseEvent eventType,
            BioDevice.ObjectCountCallback callback);

        [DllImport("LScanEssentialsBioBase.dll", EntryPoint = "BioB_RegisterDeviceCallback")]
        internal static extern BioBaseError BioB_RegisterDeviceCallback(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            IntPtr context,
            BioBaseEvent eventType,
            BioDevice.UserInputCallback callback);

        [DllImport("LScanEssentialsBioBase.dll", EntryPoint = "BioB_RegisterDeviceCallback")]
        internal static extern BioBaseError BioB_RegisterDeviceCallback(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            IntPtr context,
            BioBaseEvent eventType,
            BioDevice.ObjectPresentCallback callback);

        [DllImport("LScanEssentialsBioBase.dll", EntryPoint = "BioB_RegisterDeviceCallback")]
        internal static extern BioBaseError BioB_RegisterDeviceCallback(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            IntPtr context,
            BioBaseEvent eventType,
            BioDevice.OutputCommandCompleteCallback callback);

        /// <summary>
        /// This overload is the only one taking a BioDeviceCollector delegate. The native side
        /// receives an untyped pointer, so eventType is what separates this registration from the
        /// others.
        /// </summary>
        [DllImport("LScanEssentialsBioBase.dll", EntryPoint = "BioB_RegisterDeviceCallback")]
        internal static extern BioBaseError BioB_RegisterDeviceCallback(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            IntPtr context,
            BioBaseEvent eventType,
            BioDeviceCollector.DeviceCountCallback callback);
        #endregion

        #region DeviceProperties
        [DllImport("LScanEssentialsBioBase.dll", EntryPoint = "BioB_GetProperties")]
        internal static extern BioBaseError BioB_GetProperties(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            out IntPtr xml);

        /// <summary>
        /// The XML goes in as a temporary UTF-16 copy made for this call, so native code must not
        /// keep the pointer after returning.
        /// </summary>
        [DllImport("LScanEssentialsBioBase.dll", EntryPoint = "BioB_SetProperties")]
        internal static extern BioBaseError BioB_SetProperties(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            [MarshalAs(UnmanagedType.LPWStr)] String xml);

        /// <summary>
        /// The value is returned as a raw pointer rather than a string, so the caller must decode
        /// it and check for zero.
        /// </summary>
        [DllImport("LScanEssentialsBioBase.dll", EntryPoint = "BioB_GetProperty")]
        internal static extern BioBaseError BioB_GetProperty(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            [MarshalAs(UnmanagedType.LPWStr)] String propertyName,
            out IntPtr value);

        [DllImport("LScanEssentialsBioBase.dll", EntryPoint = "BioB_SetProperty")]
        internal static extern BioBaseError BioB_SetProperty(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            [MarshalAs(UnmanagedType.LPWStr)] String propertyName,
            [MarshalAs(UnmanagedType.LPWStr)] String value);
        #endregion

        [DllImport("LScanEssentialsBioBase.dll", EntryPoint = "BioB_CancelAcquisition")]
        internal static extern BioBaseError BioB_CancelAcquisition([MarshalAs(UnmanagedType.LPWStr)] String deviceId);

        /// <summary>
        /// Both enum arguments cross as their underlying integer values, so these values must match
        /// the native library's numbering.
        /// </summary>
        [DllImport("LScanEssentialsBioBase.dll", EntryPoint = "BioB_BeginAcquisitionProcess")]
        internal static extern BioBaseError BioB_BeginAcquisitionProcess(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            BiometricPosition position,
            ImpressionType impressionType);

        [DllImport("LScanEssentialsBioBase.dll", EntryPoint = "BioB_RequestAcquisitionOverride")]
        internal static extern BioBaseError BioB_RequestAcquisitionOverride([MarshalAs(UnmanagedType.LPWStr)] String deviceId);

        [DllImport("LScanEssentialsBioBase.dll", EntryPoint = "BioB_SetOutputData")]
        internal static extern BioBaseError BioB_SetOutputData(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId, 
            BioBaseDeviceOutputData outputData);

        /// <summary>
        /// The handle is passed as a bare IntPtr, and the marshaler does nothing to keep its window
        /// alive. It must therefore stay valid while it is in use.
        /// </summary>
        [DllImport("LScanEssentialsBioBase.dll", EntryPoint = "BioB_SetVisualizationWindow")]
        internal static extern BioBaseError BioB_SetVisualizationWindow(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            IntPtr windowHandle,
            [MarshalAs(UnmanagedType.LPWStr)] String visuializerName,
            BioBaseOsType osType);

        [DllImport("LScanEssentialsBioBase.dll", EntryPoint = "BioB_RenderGraphics")]
        internal static extern BioBaseError BioB_RenderGraphics(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            [MarshalAs(UnmanagedType.LPWStr)] String xml);

        /// <summary>
        /// The pointer is handed over untouched, and the managed side neither copies nor frees it.
        /// </summary>
        [DllImport("LScanEssentialsBioBase.dll", EntryPoint = "BioB_Free")]
        internal static extern BioBaseError BioB_Free(IntPtr ptrLPWStr);

        /// <summary>
        /// UnmanagedType.Bool makes the flag a 4-byte Win32 BOOL, with any nonzero value read as
        /// true. Because it is ref, the caller's initial value is passed in too.
        /// </summary>
        [DllImport("LScanEssentialsBioBase.dll", EntryPoint = "BioB_IsDeviceOpened")]
        internal static extern BioBaseError BioB_IsDeviceOpened(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            [MarshalAs(UnmanagedType.Bool)] ref Boolean open);

        [DllImport("LScanEssentialsBioBase.dll", EntryPoint = "BioB_IsDeviceReady")]
        internal static extern BioBaseError BioB_IsDeviceReady(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            [MarshalAs(UnmanagedType.Bool)] ref Boolean ready);

        /// <summary>
        /// Same BOOL marshaling as the queries above. Here the flag reports whether the device is
        /// acquiring.
        /// </summary>
        [DllImport("LScanEssentialsBioBase.dll", EntryPoint = "BioB_IsDeviceAcquiring")]
        internal static extern BioBaseError BioB_IsDeviceAcquiring(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            [MarshalAs(UnmanagedType.Bool)] ref Boolean live);
        #endregion
    }
}
