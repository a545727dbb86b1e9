/*
 * Declares the exports of bba_iscan.dll as static extern methods that wrapper code calls directly.
 * Each import returns the native BioBaseError code instead of throwing, so every caller has to
 * check that value itself. Device-scoped calls name a device by an id string marshaled as UTF-16,
 * and text results come back as raw native pointers through out IntPtr parameters.
 * BioB_RegisterDeviceCallback is bound ten times to one export, once per delegate type, and the
 * compiler picks the binding from the callback's type.
 */
using System;
using System.Runtime.InteropServices;

namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// A private wrapper class for the native methods exported by the IRIS BioBase, represented as static external methods
    /// </summary>
    internal class BioBaseIrisSdkUnsafeMethods
    {
        /// <summary>
        /// The private constructor blocks instantiation, because every member is static and is
        /// reached through the type name.
        /// </summary>
        private BioBaseIrisSdkUnsafeMethods()
        {
        }

        #region General
        /// <summary>
        /// The library is resolved on the first call to any import, not when the type loads. A
        /// missing bba_iscan.dll therefore shows up as a DllNotFoundException, and a missing export
        /// as an EntryPointNotFoundException, at that call rather than as a BioBaseError value.
        /// </summary>
        [DllImport("bba_iscan.dll", EntryPoint = "BioB_Open")]
        internal static extern BioBaseError BioB_Open();

        [DllImport("bba_iscan.dll", EntryPoint = "BioB_Close")]
        internal static extern BioBaseError BioB_Close();

        /// <summary>
        /// The out IntPtr is a native pointer, not a managed string. The marshaler does no
        /// conversion here, so the caller must read and decode it and must cope with a zero
        /// pointer.
        /// </summary>
        [DllImport("bba_iscan.dll", EntryPoint = "BioB_GetAPIProperties")]
        internal static extern BioBaseError BioB_GetAPIProperties(out IntPtr xml);
        #endregion

        #region Device Setup
        /// <summary>
        /// The count is declared ref rather than out, so the caller's current value is also sent
        /// in. Initialise it before the call.
        /// </summary>
        [DllImport("bba_iscan.dll", EntryPoint = "BioB_GetDeviceCount")]
        internal static extern BioBaseError BioB_GetDeviceCount(ref Int32 deviceCount);

        [DllImport("bba_iscan.dll", EntryPoint = "BioB_GetDevicesInfo")]
        internal static extern BioBaseError BioB_GetDevicesInfo(out IntPtr xml);

        /// <summary>
        /// The id crosses as a null-terminated UTF-16 copy that is valid only for the duration of
        /// the call. Every deviceId in this class is marshaled the same way.
        /// </summary>
        [DllImport("bba_iscan.dll", EntryPoint = "BioB_OpenDevice")]
        internal static extern BioBaseError BioB_OpenDevice([MarshalAs(UnmanagedType.LPWStr)] String deviceId); 

        [DllImport("bba_iscan.dll", EntryPoint = "BioB_CloseDevice")]
        internal static extern BioBaseError BioB_CloseDevice([MarshalAs(UnmanagedType.LPWStr)] String deviceId);

        #region DeviceCallback
        /// <summary>
        /// This overload and the nine after it bind the same native export and differ only in
        /// delegate type. The marshaler turns the delegate into a function pointer that stays valid
        /// only while the delegate is reachable. If the native side keeps the pointer for later
        /// events, the caller must hold a reference to the delegate for as long as it is
        /// registered, or the garbage collector may reclaim it.
        /// </summary>
        [DllImport("bba_iscan.dll", EntryPoint = "BioB_RegisterDeviceCallback")]
        internal static extern BioBaseError BioB_RegisterDeviceCallback(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            IntPtr context,
            BioBaseEvent eventType,
            BioDevice.PreviewCallback callback);

        [DllImport("bba_iscan.dll", EntryPoint = "BioB_RegisterDeviceCallback")]
        internal static extern BioBaseError BioB_RegisterDeviceCallback(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            IntPtr context,
            BioBaseEvent eventType,
            BioDevice.InitProgressCallback callback);

        [DllImport("bba_iscan.dll", EntryPoint = "BioB_RegisterDeviceCallback")]
        internal static extern BioBaseError BioB_RegisterDeviceCallback(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            IntPtr context,
            BioBaseEvent eventType,
            BioDevice.BioBaseCallback callback);

        [DllImport("bba_iscan.dll", EntryPoint = "BioB_RegisterDeviceCallback")]
        internal static extern BioBaseError BioB_RegisterDeviceCallback(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            IntPtr context,
            BioBaseEvent eventType,
            BioDevice.DataAvailableCallback callback);

        [DllImport("bba_iscan.dll", EntryPoint = "BioB_RegisterDeviceCallback")]
        internal static extern BioBaseError BioB_RegisterDeviceCallback(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            IntPtr context,
            BioBaseEvent eventType,
            BioDevice.ObjectQualityCallback callback);

        [DllImport("bba_iscan.dll", EntryPoint = "BioB_RegisterDeviceCallback")]
        internal static extern BioBaseError BioB_RegisterDeviceCallback(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            IntPtr context,
            BioBaseEvent eventType,
            BioDevice.ObjectCountCallback callback);

        [DllImport("bba_iscan.dll", EntryPoint = "BioB_RegisterDeviceCallback")]
        internal static extern BioBaseError BioB_RegisterDeviceCallback(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            IntPtr context,
            BioBaseEvent eventType,
            BioDevice.UserInputCallback callback);

        [DllImport("bba_iscan.dll", EntryPoint = "BioB_RegisterDeviceCallback")]
        internal static extern BioBaseError BioB_RegisterDeviceCallback(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            IntPtr context,
            BioBaseEvent eventType,
            BioDevice.ObjectPresentCallback callback);

        [DllImport("bba_iscan.dll", EntryPoint = "BioB_RegisterDeviceCallback")]
        internal static extern BioBaseError BioB_RegisterDeviceCallback(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            IntPtr context,
            BioBaseEvent eventType,
            BioDevice.OutputCommandCompleteCallback callback);

        /// <summary>
        /// This overload uses a delegate declared on BioDeviceCollector instead of BioDevice. The
        /// function pointer carries no type, so eventType is the only argument that tells the
        /// registrations apart.
        /// </summary>
        [DllImport("bba_iscan.dll", EntryPoint = "BioB_RegisterDeviceCallback")]
        internal static extern BioBaseError BioB_RegisterDeviceCallback(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            IntPtr context,
            BioBaseEvent eventType,
            BioDeviceCollector.DeviceCountCallback callback);
        #endregion

        #region DeviceProperties
        [DllImport("bba_iscan.dll", EntryPoint = "BioB_GetProperties")]
        internal static extern BioBaseError BioB_GetProperties(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            out IntPtr xml);

        [DllImport("bba_iscan.dll", EntryPoint = "BioB_SetProperties")]
        internal static extern BioBaseError BioB_SetProperties(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            [MarshalAs(UnmanagedType.LPWStr)] String xml);

        [DllImport("bba_iscan.dll", EntryPoint = "BioB_GetProperty")]
        internal static extern BioBaseError BioB_GetProperty(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            [MarshalAs(UnmanagedType.LPWStr)] String propertyName,
            out IntPtr value);

        [DllImport("bba_iscan.dll", EntryPoint = "BioB_SetProperty")]
        internal static extern BioBaseError BioB_SetProperty(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            [MarshalAs(UnmanagedType.LPWStr)] String propertyName,
            [MarshalAs(UnmanagedType.LPWStr)] String value);
        #endregion

        [DllImport("bba_iscan.dll", EntryPoint = "BioB_CancelAcquisition")]
        internal static extern BioBaseError BioB_CancelAcquisition([MarshalAs(UnmanagedType.LPWStr)] String deviceId);

        /// <summary>
        /// position and impressionType cross as their enums' underlying integer values, so those
        /// numeric values must match the native definitions.
        /// </summary>
        [DllImport("bba_iscan.dll", EntryPoint = "BioB_BeginAcquisitionProcess")]
        internal static extern BioBaseError BioB_BeginAcquisitionProcess(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            BiometricPosition position,
            ImpressionType impressionType);

        [DllImport("bba_iscan.dll", EntryPoint = "BioB_RequestAcquisitionOverride")]
        internal static extern BioBaseError BioB_RequestAcquisitionOverride([MarshalAs(UnmanagedType.LPWStr)] String deviceId);

        [DllImport("bba_iscan.dll", EntryPoint = "BioB_SetOutputData")]
        internal static extern BioBaseError BioB_SetOutputData(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            BioBaseDeviceOutputData outputData);

        /// <summary>
        /// The window handle is passed as a bare IntPtr. Nothing here keeps the owning window
        /// alive, so the handle has to stay valid while it is in use.
        /// </summary>
        [DllImport("bba_iscan.dll", EntryPoint = "BioB_SetVisualizationWindow")]
        internal static extern BioBaseError BioB_SetVisualizationWindow(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            IntPtr windowHandle,
            [MarshalAs(UnmanagedType.LPWStr)] String visuializerName,
            BioBaseOsType osType);

        [DllImport("bba_iscan.dll", EntryPoint = "BioB_RenderGraphics")]
        internal static extern BioBaseError BioB_RenderGraphics(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            [MarshalAs(UnmanagedType.LPWStr)] String xml);

        /// <summary>
        /// The pointer passes through unchanged, and the marshaler neither copies nor releases it.
        /// </summary>
        [DllImport("bba_iscan.dll", EntryPoint = "BioB_Free")]
        internal static extern BioBaseError BioB_Free(IntPtr ptrLPWStr);

        /// <summary>
        /// UnmanagedType.Bool marshals the flag as a 4-byte Win32 BOOL, where any nonzero value
        /// reads as true. Because the flag is ref, the caller's initial value is sent in as well.
        /// </summary>
        [DllImport("bba_iscan.dll", EntryPoint = "BioB_IsDeviceOpened")]
        internal static extern BioBaseError BioB_IsDeviceOpened(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            [MarshalAs(UnmanagedType.Bool)] ref Boolean open);

        [DllImport("bba_iscan.dll", EntryPoint = "BioB_IsDeviceReady")]
        internal static extern BioBaseError BioB_IsDeviceReady(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            [MarshalAs(UnmanagedType.Bool)] ref Boolean ready);

        [DllImport("bba_iscan.dll", EntryPoint = "BioB_IsDeviceAcquiring")]
        internal static extern BioBaseError BioB_IsDeviceAcquiring(
            [MarshalAs(UnmanagedType.LPWStr)] String deviceId,
            [MarshalAs(UnmanagedType.Bool)] ref Boolean live);
        #endregion
    }
}
