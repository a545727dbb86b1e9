/*
 * Implements BaseSdkWrapper by forwarding each call to BioBaseLseUnsafeMethods and returning the
 * native result code unchanged, leaving callers such as BioDevice to pass it to CheckResult. Calls
 * that return text receive a native UTF-16 pointer, copy it into a managed string and release it
 * with BioB_Free, skipping both steps when the code is negative. Open and Close also write an
 * information entry to the event log. The RegisterDeviceCallback overloads differ only in delegate
 * type, so each callback shape maps to its own native signature.
 */
namespace BrivoVik.BioBaseDotNet {
  using System;
  using System.Runtime.InteropServices;

  /// <summary>Wraps external calls to unsafe LSCAN methods and checks return values.</summary>
  internal class LseSdkWrapper : BaseSdkWrapper {
      internal LseSdkWrapper() {
      }

      /// <summary>
      /// Logs before calling BioB_Open, so the entry records the attempt even when opening fails;
      /// the text names the executing assembly's path and version, as in "... Open using
      /// &lt;path&gt; version:&lt;version&gt;."
      /// </summary>
      internal override BioBaseError Open() {
        System.Reflection.Assembly assm = System.Reflection.Assembly.GetExecutingAssembly();
        System.Reflection.AssemblyName assmName = assm.GetName();
        string msg = "BioBase.NET LScan Essentials Open using " + assm.Location + string.Format(" version:{0}.", assmName.Version);
        WriteLogEvent(msg, System.Diagnostics.EventLogEntryType.Information);

        return BioBaseLseUnsafeMethods.BioB_Open();
      }

      /// <summary>
      /// Closes first and logs afterwards, whatever BioB_Close returned.
      /// </summary>
      internal override BioBaseError Close() {
        BioBaseError ret = BioBaseLseUnsafeMethods.BioB_Close();
        WriteLogEvent("BioBase.NET LScan Essentials Close.", System.Diagnostics.EventLogEntryType.Information);
        return ret;
      }

      internal override BioBaseError GetApiProperties(out string xml) {
        IntPtr intPtr;
        BioBaseError retval = BioBaseLseUnsafeMethods.BioB_GetAPIProperties(out intPtr);

        // Callers get an empty string, not null, whenever the code is negative.
        xml = string.Empty;
        if (retval >= 0) // Skip if return value is less than zero b/c there's no data to read.
        {
          // The native string is released in finally, so it is freed whether the copy succeeds or
          // throws; an ArgumentNullException from the copy is rethrown as BioBaseException with
          // the BadPropertiesXml message.
          try {
            xml = Marshal.PtrToStringUni(intPtr);
          } catch (System.ArgumentNullException ane) {
            // " intPtr is null."
            throw new BioBaseException(Properties.Resources.BadPropertiesXml, ane);
          } finally {
            BioBaseLseUnsafeMethods.BioB_Free(intPtr);
          }
        }

        return retval;
      }

      /// <summary>
      /// Plain pass-through; the SDK writes the count into deviceCount.
      /// </summary>
      internal override BioBaseError GetDeviceCount(ref int deviceCount) {
        return BioBaseLseUnsafeMethods.BioB_GetDeviceCount(ref deviceCount);
      }

      /// <summary>
      /// Same read-copy-free pattern as GetApiProperties, here for the devices' information XML.
      /// </summary>
      internal override BioBaseError GetDevicesInfo(out string xml) {
        IntPtr intPtr;
        BioBaseError retval = BioBaseLseUnsafeMethods.BioB_GetDevicesInfo(out intPtr);

        xml = string.Empty;
        if (retval >= 0) // Skip if return value is less than zero b/c there's no data to read.
        {
          try {
            xml = Marshal.PtrToStringUni(intPtr);
          } catch (System.ArgumentNullException ane) {
            // " intPtr is null."
            throw new BioBaseException(Properties.Resources.BadPropertiesXml, ane);
          } finally {
            BioBaseLseUnsafeMethods.BioB_Free(intPtr);
          }
        }

        return retval;
      }

      /// <summary>
      /// reset is passed straight to BioB_OpenDevice; BioDevice.Open() with no argument sends
      /// false.
      /// </summary>
      internal override BioBaseError OpenDevice(
          string deviceId,
          bool reset) {
        return BioBaseLseUnsafeMethods.BioB_OpenDevice(deviceId, reset);
      }

      /// <summary>
      /// BioDevice.Close passes false for sendToStandby.
      /// </summary>
      internal override BioBaseError CloseDevice(
          string deviceId,
          bool sendToStandby) {
        return BioBaseLseUnsafeMethods.BioB_CloseDevice(deviceId, sendToStandby);
      }

      /// <summary>
      /// The marshaler turns the delegate into a native function pointer; the caller must keep the
      /// delegate referenced for as long as the SDK may call it, which BioDevice does with its
      /// fields.
      /// </summary>
      internal override BioBaseError RegisterDeviceCallback(
          string deviceId,
          IntPtr context,
          BioBaseEvent eventType,
          BioDevice.PreviewCallback callback) {
        return BioBaseLseUnsafeMethods.BioB_RegisterDeviceCallback(
            deviceId,
            context,
            eventType,
            callback);
      }
      internal override BioBaseError RegisterDeviceCallback(
          string deviceId,
          IntPtr context,
          BioBaseEvent eventType,
          BioDevice.InitProgressCallback callback) {
        return BioBaseLseUnsafeMethods.BioB_RegisterDeviceCallback(
            deviceId,
            context,
            eventType,
            callback);
      }

      internal override BioBaseError RegisterDeviceCallback(
          string deviceId,
          IntPtr context,
          BioBaseEvent eventType,
          BioDevice.BioBaseCallback callback) {
        return BioBaseLseUnsafeMethods.BioB_RegisterDeviceCallback(
            deviceId,
            context,
            eventType,
            callback);
      }
      internal override BioBaseError RegisterDeviceCallback(
          string deviceId,
          IntPtr context,
          BioBaseEvent eventType,
          BioDevice.DataAvailableCallback callback) {
        return BioBaseLseUnsafeMethods.BioB_RegisterDeviceCallback(
            deviceId,
            context,
            eventType,
            callback);
      }
      internal override BioBaseError RegisterDeviceCallback(
          string deviceId,
          IntPtr context,
          BioBaseEvent eventType,
          BioDevice.ObjectQualityCallback callback) {
        return BioBaseLseUnsafeMethods.BioB_RegisterDeviceCallback(
            deviceId,
            context,
            eventType,
            callback);
      }
      internal override BioBaseError RegisterDeviceCallback(
          string deviceId,
          IntPtr context,
          BioBaseEvent eventType,
          BioDevice.ObjectCountCallback callback) {
        return BioBaseLseUnsafeMethods.BioB_RegisterDeviceCallback(
            deviceId,
            context,
            eventType,
            callback);
      }
      internal override BioBaseError RegisterDeviceCallback(
          string deviceId,
          IntPtr context,
          BioBaseEvent eventType,
          BioDevice.UserInputCallback callback) {
        return BioBaseLseUnsafeMethods.BioB_RegisterDeviceCallback(
            deviceId,
            context,
            eventType,
            callback);
      }
      internal override BioBaseError RegisterDeviceCallback(
          string deviceId,
          IntPtr context,
          BioBaseEvent eventType,
          BioDevice.ObjectPresentCallback callback) {
        return BioBaseLseUnsafeMethods.BioB_RegisterDeviceCallback(
            deviceId,
            context,
            eventType,
            callback);
      }
      internal override BioBaseError RegisterDeviceCallback(
          string deviceId,
          IntPtr context,
          BioBaseEvent eventType,
          BioDevice.OutputCommandCompleteCallback callback) {
        return BioBaseLseUnsafeMethods.BioB_RegisterDeviceCallback(
            deviceId,
            context,
            eventType,
            callback);
      }
      /// <summary>
      /// Same registration for the collector's device-count callback.
      /// </summary>
      internal override BioBaseError RegisterDeviceCallback(
          string deviceId,
          IntPtr context,
          BioBaseEvent eventType,
          BioDeviceCollector.DeviceCountCallback callback) {
        return BioBaseLseUnsafeMethods.BioB_RegisterDeviceCallback(
            deviceId,
            context,
            eventType,
            callback);
      }

      /// <summary>
      /// Same read-copy-free pattern: a negative code leaves xml empty and nothing is freed.
      /// </summary>
      internal override BioBaseError GetProperties(
          string deviceId,
          out string xml) {
        IntPtr intPtr;
        BioBaseError retval = BioBaseLseUnsafeMethods.BioB_GetProperties(deviceId, out intPtr);
        xml = string.Empty;
        //
        // cpp reference:  xml is allocated with CoTaskMemAlloc
        // free with CoTaskMemFree)
        //
        if (retval >= 0) {
          try {
            xml = Marshal.PtrToStringUni(intPtr);
          } catch (System.ArgumentNullException ane) {
            // " intPtr is null."
            throw new BioBaseException(Properties.Resources.BadPropertiesXml, ane);
          } finally {
            BioBaseLseUnsafeMethods.BioB_Free(intPtr);
          }
        }

        return retval;
      }

      internal override BioBaseError SetProperties(
          string deviceId,
          string xml) {
        return BioBaseLseUnsafeMethods.BioB_SetProperties(deviceId, xml);
      }

      /// <summary>
      /// Unlike the XML readers, a failed copy is reported with the PropertyNotAvailable message.
      /// </summary>
      internal override BioBaseError GetProperty(
          string deviceId,
          string propertyName,
          out string value) {
        IntPtr intPtr;
        BioBaseError retval;
        retval =
            BioBaseLseUnsafeMethods.BioB_GetProperty(deviceId, propertyName, out intPtr);

        value = string.Empty;
        if (retval >= 0) {
          try {
            value = Marshal.PtrToStringUni(intPtr);
          } catch (System.ArgumentNullException ane) {
            // " intPtr is null."
            throw new BioBaseException(Properties.Resources.PropertyNotAvailable, ane);
          } finally {
            BioBaseLseUnsafeMethods.BioB_Free(intPtr);
          }
        }

        return retval;
      }

      /// <summary>
      /// The value is sent as given; BioDevice.SetPropertyValue calls this after its open check.
      /// </summary>
      internal override BioBaseError SetProperty(
          string deviceId,
          string propertyName,
          string value) {
        return BioBaseLseUnsafeMethods.BioB_SetProperty(deviceId, propertyName, value);
      }

      internal override BioBaseError CancelAcquisition(
          string deviceId) {
        return BioBaseLseUnsafeMethods.BioB_CancelAcquisition(deviceId);
      }

      internal override BioBaseError BeginAcquisitionProcess(
          string deviceId,
          BiometricPosition position,
          ImpressionType impressionType) {
        return BioBaseLseUnsafeMethods.BioB_BeginAcquisitionProcess(
          deviceId,
          position,
          impressionType);
      }
      internal override BioBaseError RequestAcquisitionOverride(
          string deviceId) {
        return BioBaseLseUnsafeMethods.BioB_RequestAcquisitionOverride(deviceId);
      }

      /// <summary>
      /// The output struct is copied by value into the native call.
      /// </summary>
      internal override BioBaseError SetOutputData(
          string deviceId,
          BioBaseDeviceOutputData outputData) {
        return BioBaseLseUnsafeMethods.BioB_SetOutputData(deviceId, outputData);
      }

      /// <summary>
      /// Binds a native window handle to one of the device's named visualizers; the OS type is
      /// passed alongside.
      /// </summary>
      internal override BioBaseError SetVisualizationWindow(
          string deviceId,
          IntPtr windowHandle,
          string visualizerName,
          BioBaseOsType osType) {
        return BioBaseLseUnsafeMethods.BioB_SetVisualizationWindow(
          deviceId,
          windowHandle,
          visualizerName,
          osType);
      }
      internal override BioBaseError RenderGraphics(
          string deviceId,
          string xml) {
        return BioBaseLseUnsafeMethods.BioB_RenderGraphics(deviceId, xml);
      }

      /// <summary>
      /// Releases a string the SDK returned; the readers above call BioB_Free directly instead.
      /// </summary>
      internal override BioBaseError Free(IntPtr ptrLPWStr) {
        return BioBaseLseUnsafeMethods.BioB_Free(ptrLPWStr);
      }

      /// <summary>
      /// The three state queries write their answer into the ref flag; IsDeviceAcquiring backs
      /// BioDevice.IsAcquiring.
      /// </summary>
      internal override BioBaseError IsDeviceOpened(string deviceId, ref bool open) {
        return BioBaseLseUnsafeMethods.BioB_IsDeviceOpened(deviceId, ref open);
      }
      internal override BioBaseError IsDeviceReady(string deviceId, ref bool ready) {
        return BioBaseLseUnsafeMethods.BioB_IsDeviceReady(deviceId, ref ready);
      }
      internal override BioBaseError IsDeviceAcquiring(string deviceId, ref bool live) {
        return BioBaseLseUnsafeMethods.BioB_IsDeviceAcquiring(deviceId, ref live);
      }
  }
}
