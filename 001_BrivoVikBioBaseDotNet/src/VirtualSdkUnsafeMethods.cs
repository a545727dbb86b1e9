using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// Interop layer to all functions in the BrivoVik Device API
    /// This class is common to all SDK Wrappers since the virtual instrument does not
    /// implement the standard bookkeeping of the devices.
    /// 
    /// WARNING!!!
    /// Change DLL Import File Name to call different wrapper
    /// VirtualDeviceSDK.dll
    /// Iris.dll
    /// LSE_DF.dll
    /// Mobile.dll
    /// FScanEssentials.dll
    /// 
    /// </summary>
    internal class VirtualSdkUnsafeMethods
    {
        /// <summary>
        /// Private so no instance is ever made; all members are static.
        /// </summary>
        private VirtualSdkUnsafeMethods()
        {
        }

        #region BIOB_API Functions

        #region BIOB_OPEN

        /// <summary>
        /// Every import in this class names the same DLL file, so all calls go to one native
        /// library. The library is loaded on the first call, and a missing file raises
        /// DllNotFoundException at that point.
        /// </summary>
        [DllImport("VirtualDeviceSDK.dll")]  //WARNING!!! Change DLL Import File Name to call different wrapper
        internal extern static BioBaseError BioB_Open();
        #endregion

        #region BIOB_CLOSE

        /// <summary>
        /// This function releases the BioBase library resources. It can be called very early in a program or the exit( );
        //function can be used to end the program. Once called, BioBase library functions can no longer be called. 
        //It is recommended that <see cref="BioB_Close"/> be called before the program exits to properly release library
        //resources that may be allocated or in use.  NOTE: If BIOB_OPEN is not called before this function then no devices associated 
        //with the program are closed
        /// </summary>
        /// <returns></returns>
        [DllImport("VirtualDeviceSDK.dll")]  //WARNING!!! Change DLL Import File Name to call different wrapper
        internal extern static BioBaseError BioB_Close();
        #endregion

        #region BIOB_GETAPIPROPERTIES

        /// <summary>
        ///  Function retrieves the properties of an API wide nature, not device instance specific
        /// <param name="xml">Returns a string pointer to the xml dataString if function succeeds, otherwise returns
        /// NULL and an error is set.  Caller must free string memory using <see cref="BioB_Free"/>.</param>
        /// <returns></returns>
        [DllImport("VirtualDeviceSDK.dll")]  //WARNING!!! Change DLL Import File Name to call different wrapper
        internal extern static BioBaseError BioB_GetAPIProperties(out IntPtr xml);
        #endregion

        #region BIOB_GETDEVCOUNT

        /// <summary>
        /// This function retrieves the device count of the external devices associated with the current API instance.
        /// <param >deviceCount	returns the number of devices if the function succeeds, otherwise an error is set.</param>
        /// <returns></returns>
        [DllImport("VirtualDeviceSDK.dll")]  //WARNING!!! Change DLL Import File Name to call different wrapper
        internal extern static BioBaseError BioB_GetDeviceCount(ref Int32 deviceCount);
        #endregion

        #region BIOB_GETDEVICESINFO

        /// <summary>
        /// This function returns a string of xml information on all connected devices. 
        /// </summary>
        /// <param name="xml">Returns a string pointer to the xml dataString if function succeeds, otherwise returns
        /// NULL and an error is set.  Caller must free string memory using <see cref="BioB_Free"/>. For text formatting consider using
        /// WriteFormatted <see cref="XmlDocument"/></param>
        [DllImport("VirtualDeviceSDK.dll")]  //WARNING!!! Change DLL Import File Name to call different wrapper
        internal extern static BioBaseError BioB_GetDevicesInfo(out IntPtr xml);
        #endregion

        #region BIOB_OPENDEVICE

        /// <summary>
        /// This function opens a device for exclusive use by the calling program. 
        /// By opening a device, API resources are allocated for that device and API functions corresponding to the device
        /// are then allowed to function. Each device needs to be opened before it can be used  and closed  when
        /// finished by calling <see cref="BioB_CloseDevice"/>. 
        /// NOTE: if this function is not called and API functions corresponding
        /// to a device are called, then the device will return an error. If the application is only using
        /// feature extraction methods it is not necessary to call this function.
        /// </summary>
        /// <param internal name="deviceId">Device Id of the device</param>
        [DllImport("VirtualDeviceSDK.dll")]  //WARNING!!! Change DLL Import File Name to call different wrapper
        internal extern static BioBaseError BioB_OpenDevice([MarshalAs(UnmanagedType.LPWStr)] string deviceId);
        #endregion

        #region BIOB_CLOSEDEVICE

        /// <summary>
        /// This function closes a device opened with <see cref="BioB_OpenDevice"/>. This releases API resources and
        /// makes the ability to use functions related to that device unavailable.
        /// </summary>
        /// <param internal name="hDevice">LPWSTR device , empty string specifies to close all devices besides the
        /// device instantiated by BioB_Open. In this case all API functions related to all
        /// devices becomes unavailable. Calling BioB_OPEN again makes the device available again.</param>
        [DllImport("VirtualDeviceSDK.dll")]  //WARNING!!! Change DLL Import File Name to call different wrapper
        internal extern static BioBaseError BioB_CloseDevice([MarshalAs(UnmanagedType.LPWStr)] string deviceId);
        #endregion

        #region BIOB_REGISTERDEVICECALLBACK

        /// <summary>
        /// The callback function has the form : (<see cref="BioDevice.PreviewCallback"/>)
        /// This function registers your callback function with the device instance.
        /// you may optionally include a pointer to something in the context, you can register the same callback
        /// again with a different context. <see cref="BioE_PreviewCallback"/> and you will get both callbacks using 
        /// the specified context.
        /// </summary>
        /// <param internal name="deviceId"> internal string device pointer. Callback applies to only this device</param>
        /// <param internal name="context">An optional context pointer that is passed in the callback</param>
        /// <param internal name="eventType">An optional event that must be in the following list: <see cref="BioB_CancelAcquisition"/></param>
        /// <param internal name="callback">The callback function pointer <see cref="BioE_PreviewCallback"/></param>
        [DllImport("VirtualDeviceSDK.dll")]  //WARNING!!! Change DLL Import File Name to call different wrapper
        internal extern static BioBaseError BioB_RegisterDeviceCallback(
                                [MarshalAs(UnmanagedType.LPWStr)] string deviceId,
                                IntPtr context, 
                                BioBaseEvent eventType, 
                                BioDevice.PreviewCallback callback);

        /// <summary>
        /// The same native export is declared once per delegate type, because each callback
        /// signature needs its own managed delegate type to marshal. The caller must keep the
        /// delegate alive while the SDK may still call it.
        /// </summary>
        [DllImport("VirtualDeviceSDK.dll")]  //WARNING!!! Change DLL Import File Name to call different wrapper
        internal extern static BioBaseError BioB_RegisterDeviceCallback(
                                [MarshalAs(UnmanagedType.LPWStr)] string deviceId,
                                IntPtr context,
                                BioBaseEvent eventType,
                                BioDevice.InitProgressCallback callback);

        /// <summary>
        /// The same native export, declared again for a BioBaseCallback delegate.
        /// </summary>
        [DllImport("VirtualDeviceSDK.dll")]  //WARNING!!! Change DLL Import File Name to call different wrapper
        internal extern static BioBaseError BioB_RegisterDeviceCallback(
                        [MarshalAs(UnmanagedType.LPWStr)] string deviceId,
                        IntPtr context,
                        BioBaseEvent eventType,
                        BioDevice.BioBaseCallback callback);

        /// <summary>
        /// The same native export, declared again for a DataAvailableCallback delegate.
        /// </summary>
        [DllImport("VirtualDeviceSDK.dll")]  //WARNING!!! Change DLL Import File Name to call different wrapper
        internal extern static BioBaseError BioB_RegisterDeviceCallback(
                        [MarshalAs(UnmanagedType.LPWStr)] string deviceId,
                        IntPtr context,
                        BioBaseEvent eventType,
                        BioDevice.DataAvailableCallback callback);

        /// <summary>
        /// The same native export, declared again for an ObjectQualityCallback delegate.
        /// </summary>
        [DllImport("VirtualDeviceSDK.dll")]  //WARNING!!! Change DLL Import File Name to call different wrapper
        internal extern static BioBaseError BioB_RegisterDeviceCallback(
                                [MarshalAs(UnmanagedType.LPWStr)] string deviceId,
                                IntPtr context,
                                BioBaseEvent eventType,
                                BioDevice.ObjectQualityCallback callback);

        /// <summary>
        /// The same native export, declared again for an ObjectCountCallback delegate.
        /// </summary>
        [DllImport("VirtualDeviceSDK.dll")]  //WARNING!!! Change DLL Import File Name to call different wrapper
        internal extern static BioBaseError BioB_RegisterDeviceCallback(
                                [MarshalAs(UnmanagedType.LPWStr)] string deviceId,
                                IntPtr context,
                                BioBaseEvent eventType,
                                BioDevice.ObjectCountCallback callback);

        /// <summary>
        /// The same native export, declared again for a UserInputCallback delegate.
        /// </summary>
        [DllImport("VirtualDeviceSDK.dll")]  //WARNING!!! Change DLL Import File Name to call different wrapper
        internal extern static BioBaseError BioB_RegisterDeviceCallback(
                                [MarshalAs(UnmanagedType.LPWStr)] string deviceId,
                                IntPtr context,
                                BioBaseEvent eventType,
                                BioDevice.UserInputCallback callback);

        /// <summary>
        /// The same native export, declared again for an ObjectPresentCallback delegate.
        /// </summary>
        [DllImport("VirtualDeviceSDK.dll")]  //WARNING!!! Change DLL Import File Name to call different wrapper
        internal extern static BioBaseError BioB_RegisterDeviceCallback(
                                [MarshalAs(UnmanagedType.LPWStr)] string deviceId,
                                IntPtr context,
                                BioBaseEvent eventType,
                                BioDevice.ObjectPresentCallback callback);
        
        /// <summary>
        /// The same native export, declared again for an OutputCommandCompleteCallback delegate.
        /// </summary>
        [DllImport("VirtualDeviceSDK.dll")]  //WARNING!!! Change DLL Import File Name to call different wrapper
        internal extern static BioBaseError BioB_RegisterDeviceCallback(
                                [MarshalAs(UnmanagedType.LPWStr)] string deviceId,
                                IntPtr context,
                                BioBaseEvent eventType,
                                BioDevice.OutputCommandCompleteCallback callback);

        /// <summary>
        /// This overload is the one BioDeviceCollector uses, with an empty device id, to register
        /// its device count callback.
        /// </summary>
        [DllImport("VirtualDeviceSDK.dll")]  //WARNING!!! Change DLL Import File Name to call different wrapper
        internal extern static BioBaseError BioB_RegisterDeviceCallback(
                                [MarshalAs(UnmanagedType.LPWStr)] string deviceId,
                                IntPtr context,
                                BioBaseEvent eventType,
                                BioDeviceCollector.DeviceCountCallback callback);
        #endregion

        #region BIOB_GETPROPERTIES

        /// <summary>
        /// This is the only generic get property method in the BrivoVik Devices API. Each device property is retrieved using its
        /// human readable property name such as "SerialNumber". The property name is case insensitive, so "serialnumber",
        /// "SerialNumber", and "SERIALMUMBER" are all valid, the will all result in the device's serial number being
        /// returned. There are a few properties that are supported as a value without a device name, such as
        /// APIVersion. In these cases you may leave the property name blank, or even pass in true.
        /// List of devices, provided by this function is also supported. Property names are case sensitive.
        /// </summary>
        /// <param internal name="deviceId">device pointer</param>
        /// <param internal name="propertyName">case insensitive property none. leave blank to return all supported properties.</param>
        /// <param internal name="xml">Returns a string pointer to the xml dataString if function succeeds, otherwise returns
        /// NULL and an error is set. Caller must free string memory using BioB_Free For text formatting
        /// consider using WriteFormatted <see cref="XmlDocument"/> To insert text into the textbox of your app</param>
        /// <returns></returns>
        [DllImport("VirtualDeviceSDK.dll")]  //WARNING!!! Change DLL Import File Name to call different wrapper
        internal extern static BioBaseError BioB_GetProperties(
                                           [MarshalAs(UnmanagedType.LPWStr)] string deviceId,
                                           out IntPtr xml);
        #endregion

        #region BIOB_SETPROPERTIES

        /// <summary>
        /// This is the only generic set property method for device properties. Each device property can be set using
        /// its human readable property name such as "ReferenceLedPower". ) You may include as many properties and their
        /// corresponding values as you like, provided they are contained within the proper XML format.
        /// The human readable name of the properties and there value should be surrounded with double quotes.
        /// </summary>
        /// <param internal name="deviceId">device pointer</param>
        /// <param internal name="xml">xml text containing names and values encapsulated in quotes.</param>
        /// <returns></returns>
        [DllImport("VirtualDeviceSDK.dll")]  //WARNING!!! Change DLL Import File Name to call different wrapper
        internal extern static BioBaseError BioB_SetProperties(
                        [MarshalAs(UnmanagedType.LPWStr)] string deviceId,
                        [MarshalAs(UnmanagedType.LPWStr)] string xml);
        #endregion

        #region BIOB_GETPROPERTY

        /// <summary>
        /// This function retrieves a specific device property identified by a human readable property name. 
        /// </summary>
        /// <param internal name="hDevice">device pointer</param>
        /// <param internal name="propertyName">case insensitive actual property name</param>
        /// <param internal name="value"> returns the property <strong>value</strong> corresponds to the device
        /// <strong>propertyName</strong>. see returned pointer to the property value, without quotes if
        /// the function succeeds, otherwise returns NULL and sets an error.
        /// Caller must free string memory using BioB_Free. Pointer is valid until the device is closed or
        /// BioB_GetProperty() function called again. For text formatting
        /// consider using WriteFormatted <see cref="XmlDocument"/> To insert text into the textbox of your app.
        /// Hint use escape character for double-quotes \"
        /// </param>
        /// <returns></returns>
        [DllImport("VirtualDeviceSDK.dll")]  //WARNING!!! Change DLL Import File Name to call different wrapper
        internal extern static BioBaseError BioB_GetProperty(
                                            [MarshalAs(UnmanagedType.LPWStr)] string deviceId,
                                            [MarshalAs(UnmanagedType.LPWStr)] string propertyName,
                                            out IntPtr  value);
        #endregion

        #region BIOB_SETPROPERTY

        /// <summary>
        /// This function sets a device property identified by a human readable property name. 
        /// </summary>
        /// <param internal name="deviceId">device pointer</param>
        /// <param internal name="propertyName">case sensitive human readable property name</param>
        /// <param internal name="value">property value</param>
        /// <returns></returns>
        [DllImport("VirtualDeviceSDK.dll")]  //WARNING!!! Change DLL Import File Name to call different wrapper
        internal extern static BioBaseError BioB_SetProperty(
                                            [MarshalAs(UnmanagedType.LPWStr)] string deviceId,
                                            [MarshalAs(UnmanagedType.LPWStr)] string propertyName,
                                            [MarshalAs(UnmanagedType.LPWStr)] string value);
        #endregion

        #region BIOB_CANCELACQUISITION

        /// <summary>
        /// Starts output of all supported channels for each peripheral, but DOES NOT change device state.
        /// </summary>
        /// <param internal name="deviceId"></param>
        /// <returns></returns>
        [DllImport("VirtualDeviceSDK.dll")]  //WARNING!!! Change DLL Import File Name to call different wrapper
        internal extern static BioBaseError BioB_CancelAcquisition(
                                            [MarshalAs(UnmanagedType.LPWStr)] string deviceId);
        #endregion

        #region BIOB_BEGINACQUISITIONPROCESS

        /// <summary>
        /// Starts an acquisition process
        /// This function starts the acquisition process.This process includes all of the control signals
        /// (lights, peripheral motor/shutter, etc) to prepare the device for an output of all supported channels for each
        /// peripheral.
        /// Run <see cref="BioB_BeginAcquisitionResult"/>to clear all output channels and change the state of the device to
        /// RETRIEVE_DATA_ON<BR></BR>Run <see cref="BioB_FinishAcquisition"/> prior to
        /// running to return the state of the device back to WAIT_FOR_ACTIVE if acquisition process ended because of snap
        /// mode </returns>
        /// <param internal name="deviceId"></param>
        /// <param internal name="biometricPosition">Optional biometric position</param>
        /// <param internal name="impression">Optional impression type</param>
        /// <returns></returns>
        [DllImport("VirtualDeviceSDK.dll")]  //WARNING!!! Change DLL Import File Name to call different wrapper
        internal extern static BioBaseError BioB_BeginAcquisitionProcess(
                                            [MarshalAs(UnmanagedType.LPWStr)] string deviceId,
                                            BiometricPosition position, 
                                            ImpressionType impressionType);
        #endregion

        #region BIOB_REQUESTACQUISITIONOVERRIDE

        /// <summary>
        /// // This function requests the acquisition process for the specified device override any timeouts that may be in effect.
        /// In universal mode this is equivalent to pressing the trigger button
        /// </summary>
        /// <param internal name="hDevice">device pointer</param>
        /// <returns></returns>
        [DllImport("VirtualDeviceSDK.dll")]  //WARNING!!! Change DLL Import File Name to call different wrapper
        internal extern static BioBaseError BioB_RequestAcquisitionOverride(
                                            [MarshalAs(UnmanagedType.LPWStr)] string deviceId);
        #endregion  

        #region BIOB_SETOUTPUTDATA
        
         /// <summary>
         /// This function allows the user to clear and set which outputData channel shave data ready for consumption.</summary>
         /// <param internal name="deviceId"></param>
         /// <param internal name="outputData"></param>
         /// <returns></returns>
        [DllImport("VirtualDeviceSDK.dll")]  //WARNING!!! Change DLL Import File Name to call different wrapper
        internal extern static BioBaseError BioB_SetOutputData(
                        [MarshalAs(UnmanagedType.LPWStr)] string deviceId, 
                        BioBaseDeviceOutputData outputData);
        #endregion

        #region BIOB_SETVISUALIZATIONWINDOW

        /// <summary>
        /// Optional function to set a visualization window for supported peripheral.
        /// Must be called before registering your callback
        /// WARNING!!! Valid only for Windows platform
        /// </summary>
        /// <param internal name="deviceId">device pointer</param>
        /// <param internal name="windowHandle">Window handle into which rendering occurs</param>
        /// <param internal name="visuializerName">optional name, may be empty or NULL to select a default for the device</param>
        /// <param internal name="osType">
        /// <list type="">Must be one of the following enumerations<see cref="BioB_Free"></see></list></param>
        /// <returns></returns>
        [DllImport("VirtualDeviceSDK.dll")]  //WARNING!!! Change DLL Import File Name to call different wrapper
        internal extern static BioBaseError BioB_SetVisualizationWindow([MarshalAs(UnmanagedType.LPWStr)] string deviceId,
                                        IntPtr windowHandle, 
                                        [MarshalAs(UnmanagedType.LPWStr)] string visuializerName, 
                                        BioBaseOsType osType);
        #endregion

        #region BIOB_RENDERGRAPHICS

        /// <summary>
        /// Optional function. Renders the overlay graphics on top of the image contained in the device's preview
        /// buffer. Generally happens automatically, but it can be set to a manual mode by setting the appropriate device property.
        /// That mode is for programs which render their own images and merely want to overlay the graphics on top of the image
        /// </summary>
        /// <param internal name="deviceId">device pointer</param>
        /// <param internal name="xmlLPWSTR">XML containing instructions about the graphics to be overlayed on the image</param>
        /// <returns></returns>
        [DllImport("VirtualDeviceSDK.dll")]  //WARNING!!! Change DLL Import File Name to call different wrapper
        internal extern static BioBaseError BioB_RenderGraphics(
                                            [MarshalAs(UnmanagedType.LPWStr)] string deviceId,
                                            [MarshalAs(UnmanagedType.LPWStr)] string xml);
        #endregion

        #region BIOB_FREE

        /// <summary>
        /// Frees memory using a pointer to a unicode character string. see the  BioBase API functions returning xml
        /// memory blocks
        /// </summary>
        /// <param internal name="ptrLPWStr">ptr to xml data</param>
        /// <returns></returns>
        [DllImport("VirtualDeviceSDK.dll")]  //WARNING!!! Change DLL Import File Name to call different wrapper
        internal extern static BioBaseError BioB_Free(IntPtr ptrLPWStr);
        #endregion

        #region BIOB_ISDEVICECONNECTED

        /// <summary>
        /// The flag is marshalled as a four byte Win32 BOOL, not a one byte bool. It is passed by
        /// ref, so the caller's initial value goes in and the native result comes back.
        /// </summary>
        [DllImport("VirtualDeviceSDK.dll")]  //WARNING!!! Change DLL Import File Name to call different wrapper
        internal extern static BioBaseError BioB_IsDeviceOpened([MarshalAs(UnmanagedType.LPWStr)] string deviceId, [MarshalAs(UnmanagedType.Bool)] ref Boolean open);

        /// <summary>
        /// Uses the same BOOL marshalling and by-ref convention as BioB_IsDeviceOpened.
        /// </summary>
        [DllImport("VirtualDeviceSDK.dll")]  //WARNING!!! Change DLL Import File Name to call different wrapper
        internal extern static BioBaseError BioB_IsDeviceReady([MarshalAs(UnmanagedType.LPWStr)] string deviceId, [MarshalAs(UnmanagedType.Bool)] ref Boolean ready);

        /// <summary>
        /// Uses the same BOOL marshalling and by-ref convention as BioB_IsDeviceOpened.
        /// </summary>
        [DllImport("VirtualDeviceSDK.dll")]  //WARNING!!! Change DLL Import File Name to call different wrapper
        internal extern static BioBaseError BioB_IsDeviceAcquiring([MarshalAs(UnmanagedType.LPWStr)] string deviceId, [MarshalAs(UnmanagedType.Bool)] ref Boolean live);

        #endregion

        #endregion
    }
}
