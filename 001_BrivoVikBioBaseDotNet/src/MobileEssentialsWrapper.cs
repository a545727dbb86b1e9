/*
 * Maps the abstract operations of BaseSdkWrapper onto native calls in VirtualSdkUnsafeMethods for
 * one device family. Each supported operation forwards its arguments to a BioB_ function and
 * returns that BioBaseError unchanged. The operations this wrapper does not support return
 * BIOB_NOT_SUPPORTED without calling the SDK: starting or overriding acquisition, visualization,
 * device state queries and most callback kinds. Methods that get text back from the SDK receive a
 * native pointer. They copy it as a UTF-16 string only when the code is success or a warning, then
 * hand the pointer back through BioB_Free.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using System.Diagnostics;
using System.Reflection;

namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// This class calls the Unsafe class.  The primary purpose  more manageable
    /// smaller number of utilties.
    /// </summary>
    class MobileEssentialsWrapper : BaseSdkWrapper
    {
        #region Internal Methods
        /// <summary>
        /// Has nothing to set up; the class declares no fields of its own.
        /// </summary>
        internal MobileEssentialsWrapper()
        {
        }

        internal override BioBaseError Open()
        {
            // The location and version of this assembly go into the log, so each entry shows which
            // wrapper build opened the SDK.
            Assembly wrapperAssembly = Assembly.GetExecutingAssembly();

            AssemblyName wrapperAssemblyName = wrapperAssembly.GetName();

            string logMessage = "BioBase.NET MobileEssentials Open using " + wrapperAssembly.Location +
                string.Format(" version:{0}.", wrapperAssemblyName.Version);

            // The entry is written before BioB_Open runs, so it appears even when opening fails.
            WriteLogEvent(logMessage, EventLogEntryType.Information);

            return VirtualSdkUnsafeMethods.BioB_Open();
        }

        internal override BioBaseError Close()
        {
            // The SDK is closed first and the log entry written afterwards, whatever code
            // BioB_Close returned; that code is then passed back unchanged.
            BioBaseError result = VirtualSdkUnsafeMethods.BioB_Close();

            WriteLogEvent("BioBase.NET MobileEssentials Close.", EventLogEntryType.Information);

            return result;
        }

        internal override BioBaseError GetApiProperties(out string xml)
        {
            IntPtr intPtrXML;

            BioBaseError retCode = VirtualSdkUnsafeMethods.BioB_GetAPIProperties(out intPtrXML);

            // Set before the result is checked, so on any negative code the caller gets an empty
            // string rather than null.
            xml = String.Empty;

            // Accepts 0 and every positive warning, such as BIOB_OUTDATED_FIRMWARE (0x10001), and
            // rejects all negative errors.
            if (BioBaseError.BIOB_SUCCESS <= retCode)
            {
                try
                {
                    xml = Marshal.PtrToStringUni(intPtrXML);
                }
                catch (ArgumentNullException e)
                {
                    // The copy failure is rethrown as BioBaseException with the BadPropertiesXml
                    // message, keeping the original exception as its inner exception.
                    throw new BioBaseException(Properties.Resources.BadPropertiesXml, e);
                }
                finally
                {
                    // Runs whether or not the copy succeeded, so the SDK's buffer is handed back
                    // once for every call that passed the success test.
                    VirtualSdkUnsafeMethods.BioB_Free(intPtrXML);
                }
            }

            return retCode;
        }

        internal override BioBaseError GetDeviceCount(ref int deviceCount)
        {
            // deviceCount is passed by reference, so the caller's variable holds whatever the SDK
            // wrote into it.
            return VirtualSdkUnsafeMethods.BioB_GetDeviceCount(ref deviceCount);
        }

        internal override BioBaseError GetDevicesInfo(out string xml)
        {
            IntPtr intPtrXML;

            // Follows the same pattern as GetApiProperties: fetch the pointer, copy it on success,
            // then free it.
            BioBaseError retCode = VirtualSdkUnsafeMethods.BioB_GetDevicesInfo(out intPtrXML);

            xml = String.Empty;

            if (BioBaseError.BIOB_SUCCESS <= retCode)
            {
                try
                {
                    xml = Marshal.PtrToStringUni(intPtrXML);
                }
                catch (ArgumentNullException e)
                {
                    throw new BioBaseException(Properties.Resources.BadPropertiesXml, e);
                }
                finally
                {
                    VirtualSdkUnsafeMethods.BioB_Free(intPtrXML);
                }
            }

            return retCode;
        }

        internal override BioBaseError OpenDevice(string deviceId, bool reset)
        {
            // The reset flag is ignored; BioB_OpenDevice receives only the device id.
            return VirtualSdkUnsafeMethods.BioB_OpenDevice(deviceId);
        }

        internal override BioBaseError CloseDevice(string deviceId, bool /*not used*/ sendToStandby)
        {
            return VirtualSdkUnsafeMethods.BioB_CloseDevice(deviceId);
        }

        internal override BioBaseError RegisterDeviceCallback(string deviceId, IntPtr context, BioBaseEvent eventType,
                                                                     BioDevice.PreviewCallback callback)
        {
            // This overload and the other unsupported ones return BIOB_NOT_SUPPORTED and register
            // nothing with the SDK, so the wrapper never delivers these event kinds.
            return BioBaseError.BIOB_NOT_SUPPORTED;
        }

        internal override BioBaseError RegisterDeviceCallback(string deviceId, IntPtr context, BioBaseEvent eventType,
                                                              BioDevice.InitProgressCallback callback)
        {
            return BioBaseError.BIOB_NOT_SUPPORTED;
        }

        internal override BioBaseError RegisterDeviceCallback(string deviceId, IntPtr context, BioBaseEvent eventType,
                                                              BioDevice.BioBaseCallback callback)
        {
            return BioBaseError.BIOB_NOT_SUPPORTED;
        }

        internal override BioBaseError RegisterDeviceCallback(string deviceId, IntPtr context, BioBaseEvent eventType,
                                                             BioDevice.ObjectQualityCallback callback)
        {
            return BioBaseError.BIOB_NOT_SUPPORTED;
        }

        internal override BioBaseError RegisterDeviceCallback(string deviceId, IntPtr context, BioBaseEvent eventType,
                                                              BioDevice.ObjectCountCallback callback)
        {
            return BioBaseError.BIOB_NOT_SUPPORTED;
        }

        internal override BioBaseError RegisterDeviceCallback(string deviceId, IntPtr context, BioBaseEvent eventType,
                                                              BioDevice.UserInputCallback callback)
        {
            return BioBaseError.BIOB_NOT_SUPPORTED;
        }

        internal override BioBaseError RegisterDeviceCallback(string deviceId, IntPtr context, BioBaseEvent eventType,
                                                              BioDevice.ObjectPresentCallback callback)
        {
            return BioBaseError.BIOB_NOT_SUPPORTED;
        }

        internal override BioBaseError RegisterDeviceCallback(string deviceId, IntPtr context, BioBaseEvent eventType,
                                                              BioDeviceCollector.DeviceCountCallback callback)
        {
            return BioBaseError.BIOB_NOT_SUPPORTED;
        }

        /// <summary>
        /// One of only two callback kinds this wrapper forwards. As with any delegate handed to
        /// native code, the caller must keep it referenced for as long as the SDK may still call
        /// it.
        /// </summary>
        internal override BioBaseError RegisterDeviceCallback(string deviceId, IntPtr context, BioBaseEvent eventType,
                                                              BioDevice.DataAvailableCallback callback)
        {
            return VirtualSdkUnsafeMethods.BioB_RegisterDeviceCallback(deviceId, context, eventType, callback);
        }

        internal override BioBaseError RegisterDeviceCallback(string deviceId, IntPtr context, BioBaseEvent eventType,
                                                              BioDevice.OutputCommandCompleteCallback callback)
        {
            return VirtualSdkUnsafeMethods.BioB_RegisterDeviceCallback(deviceId, context, eventType, callback);
        }

        internal override BioBaseError GetProperties(string deviceId, out string xml)
        {
            IntPtr intPtrXML;

            BioBaseError retCode = VirtualSdkUnsafeMethods.BioB_GetProperties(deviceId, out intPtrXML);

            // Empty unless the call returns success or a warning, as in the other getters.
            xml = String.Empty;

            if (BioBaseError.BIOB_SUCCESS <= retCode)
            {
                try
                {
                    xml = Marshal.PtrToStringUni(intPtrXML);
                }
                catch (ArgumentNullException e)
                {
                    throw new BioBaseException(Properties.Resources.BadPropertiesXml, e);
                }
                finally
                {
                    VirtualSdkUnsafeMethods.BioB_Free(intPtrXML);
                }
            }

            return retCode;
        }

        internal override BioBaseError SetProperties(string deviceId, string xml)
        {
            return VirtualSdkUnsafeMethods.BioB_SetProperties(deviceId, xml);
        }

        internal override BioBaseError GetProperty(string deviceId, string propertyName, out string value)
        {
            IntPtr intPtrValue;

            // The single-value getter uses the same fetch, copy and free sequence as the XML
            // getters.
            BioBaseError retCode = VirtualSdkUnsafeMethods.BioB_GetProperty(deviceId, propertyName, out intPtrValue);

            value = String.Empty;

            if (BioBaseError.BIOB_SUCCESS <= retCode)
            {
                try
                {
                    value = Marshal.PtrToStringUni(intPtrValue);
                }
                catch (ArgumentNullException e)
                {
                    // Unlike the XML getters, a failed copy here is reported with the
                    // PropertyNotAvailable message.
                    throw new BioBaseException(Properties.Resources.PropertyNotAvailable, e);
                }
                finally
                {
                    VirtualSdkUnsafeMethods.BioB_Free(intPtrValue);
                }
            }

            return retCode;
        }

        internal override BioBaseError SetProperty(string deviceId, string propertyName, string value)
        {
            // The name and value are passed as given; validating them is left to the SDK, which
            // reports problems through the returned code.
            return VirtualSdkUnsafeMethods.BioB_SetProperty(deviceId, propertyName, value);
        }

        internal override BioBaseError CancelAcquisition(string deviceId)
        {
            // Forwarded unchanged; the result depends only on the SDK's answer for that device.
            return VirtualSdkUnsafeMethods.BioB_CancelAcquisition(deviceId);
        }

        internal override BioBaseError BeginAcquisitionProcess(string deviceId, 
            BiometricPosition position,
            ImpressionType impressionType)
        {
            // Acquisition cannot be started through this wrapper, so the position and impression
            // type are ignored.
            return BioBaseError.BIOB_NOT_SUPPORTED;
        }

        internal override BioBaseError RequestAcquisitionOverride(string deviceId)
        {
            // An acquisition override is also refused without contacting the SDK.
            return BioBaseError.BIOB_NOT_SUPPORTED;
        }

        internal override BioBaseError SetOutputData(string deviceId, BioBaseDeviceOutputData outputData)
        {
            // The output data object is handed to BioB_SetOutputData as it is.
            return VirtualSdkUnsafeMethods.BioB_SetOutputData(deviceId, outputData);
        }

        internal override BioBaseError SetVisualizationWindow(string deviceId, IntPtr windowHandle,
            string visualizerName, BioBaseOsType osType)
        {
            // Visualization is not available here; the window handle, visualizer name and OS type
            // are ignored.
            return BioBaseError.BIOB_NOT_SUPPORTED;
        }

        internal override BioBaseError RenderGraphics(string deviceId, string xml)
        {
            // Graphics rendering is refused in the same way as the visualization window.
            return BioBaseError.BIOB_NOT_SUPPORTED;
        }

        internal override BioBaseError Free(IntPtr ptrLPWStr)
        {
            // Exposes BioB_Free so that other code can hand back pointers that came from this SDK.
            return VirtualSdkUnsafeMethods.BioB_Free(ptrLPWStr);
        }

        internal override BioBaseError IsDeviceOpened(string deviceId, ref bool open)
        {
            // The state queries return BIOB_NOT_SUPPORTED and leave the ref flag as the caller
            // passed it in, so that value says nothing about the device.
            return BioBaseError.BIOB_NOT_SUPPORTED;
        }

        internal override BioBaseError IsDeviceReady(string deviceId, ref bool ready)
        {
            // ready keeps its incoming value for the same reason.
            return BioBaseError.BIOB_NOT_SUPPORTED;
        }

        internal override BioBaseError IsDeviceAcquiring(string deviceId, ref bool live)
        {
            // live is likewise left untouched.
            return BioBaseError.BIOB_NOT_SUPPORTED;
        }
        #endregion

    }
}
