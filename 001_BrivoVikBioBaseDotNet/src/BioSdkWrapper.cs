/*
 * Turns calls into the native biometric SDK into managed calls that return BioBaseError codes,
 * plus one shared routine for interpreting those codes. BaseSdkWrapper declares one abstract
 * operation per SDK call, and IrisSdkWrapper forwards each one to BioBaseIrisSdkUnsafeMethods. For
 * calls that return text, the wrapper copies the native Unicode buffer into a managed string and
 * then releases the buffer with BioB_Free. CheckResult interprets a returned code: most negative
 * codes are logged and thrown as BioBaseException, and positive codes are logged and raised
 * through the Warning event. Every log write goes through WriteLogEvent, which swallows
 * SystemException, so a logging failure never replaces the real outcome.
 */
namespace BrivoVik.BioBaseDotNet {
  using System;
  using System.Diagnostics;
  using System.Text;
  using System.Runtime.InteropServices;
  
  ///<summary>Wraps external calls to unsafe BioBase methods and checks return values.</summary>
  internal abstract class BaseSdkWrapper {
      /// <summary>
      /// Returns the SDK result code unchanged; turning it into an exception is left to
      /// CheckResult.
      /// </summary>
      internal abstract BioBaseError Open();

      internal abstract BioBaseError Close();

      internal abstract BioBaseError GetApiProperties(out string xml);

      internal abstract BioBaseError GetDeviceCount(ref int deviceCount);

      internal abstract BioBaseError GetDevicesInfo(out string xml);

      internal abstract BioBaseError OpenDevice(
          string deviceId,
          bool reset);

      internal abstract BioBaseError CloseDevice(
          string deviceId,
          bool sendToStandby);

      /// <summary>
      /// The RegisterDeviceCallback overloads differ only in the delegate type, so the compiler
      /// picks the matching native entry point from the kind of callback passed.
      /// </summary>
      internal abstract BioBaseError RegisterDeviceCallback(
          string deviceId,
          IntPtr context,
          BioBaseEvent eventType,
          BioDevice.PreviewCallback callback);
      internal abstract BioBaseError RegisterDeviceCallback(
          string deviceId,
          IntPtr context,
          BioBaseEvent eventType,
          BioDevice.InitProgressCallback callback);

      internal abstract BioBaseError RegisterDeviceCallback(
          string deviceId,
          IntPtr context,
          BioBaseEvent eventType,
          BioDevice.BioBaseCallback callback);
      internal abstract BioBaseError RegisterDeviceCallback(
          string deviceId,
          IntPtr context,
          BioBaseEvent eventType,
          BioDevice.DataAvailableCallback callback);
      internal abstract BioBaseError RegisterDeviceCallback(
          string deviceId,
          IntPtr context,
          BioBaseEvent eventType,
          BioDevice.ObjectQualityCallback callback);
      internal abstract BioBaseError RegisterDeviceCallback(
          string deviceId,
          IntPtr context,
          BioBaseEvent eventType,
          BioDevice.ObjectCountCallback callback);
      internal abstract BioBaseError RegisterDeviceCallback(
          string deviceId,
          IntPtr context,
          BioBaseEvent eventType,
          BioDevice.UserInputCallback callback);
      internal abstract BioBaseError RegisterDeviceCallback(
          string deviceId,
          IntPtr context,
          BioBaseEvent eventType,
          BioDevice.ObjectPresentCallback callback);
      internal abstract BioBaseError RegisterDeviceCallback(
          string deviceId,
          IntPtr context,
          BioBaseEvent eventType,
          BioDevice.OutputCommandCompleteCallback callback);
      internal abstract BioBaseError RegisterDeviceCallback(
          string deviceId,
          IntPtr context,
          BioBaseEvent eventType,
          BioDeviceCollector.DeviceCountCallback callback);

      /// <summary>
      /// The xml out parameter is filled only when the native call returns a non-negative code;
      /// otherwise it is an empty string.
      /// </summary>
      internal abstract BioBaseError GetProperties(
          string deviceId,
          out string xml);

      internal abstract BioBaseError SetProperties(
          string deviceId,
          string xml);

      internal abstract BioBaseError GetProperty(
          string deviceId,
          string propertyName,
          out string value);

      internal abstract BioBaseError SetProperty(
          string deviceId,
          string propertyName,
          string value);

      internal abstract BioBaseError CancelAcquisition(
          string deviceId);

      internal abstract BioBaseError BeginAcquisitionProcess(
          string deviceId,
          BiometricPosition position,
          ImpressionType impressionType);

      internal abstract BioBaseError RequestAcquisitionOverride(
          string deviceId);

      internal abstract BioBaseError SetOutputData(
          string deviceId,
          BioBaseDeviceOutputData data);

      internal abstract BioBaseError SetVisualizationWindow(
          string deviceId,
          IntPtr windowHandle,
          string visualizerName,
          BioBaseOsType osType);

      internal abstract BioBaseError RenderGraphics(
          string deviceId,
          string xml);

      /// <summary>
      /// Releases a string buffer that the native side allocated and returned.
      /// </summary>
      internal abstract BioBaseError Free(IntPtr ptrLPWStr);

      /// <summary>
      /// The state flag comes back through the ref parameter, and the return value reports only
      /// whether the query itself worked.
      /// </summary>
      internal abstract BioBaseError IsDeviceOpened(string deviceId, ref bool open);

      internal abstract BioBaseError IsDeviceReady(string deviceId, ref bool ready);

      internal abstract BioBaseError IsDeviceAcquiring(string deviceId, ref bool live);

      internal BaseSdkWrapper() {
      }

      /// <summary>
      /// Raised by FireWarning from CheckResult for positive (warning) codes only; errors are
      /// thrown instead.
      /// </summary>
      public event System.EventHandler<BioBaseWarningEventArgs> Warning;

      ///<summary>Throw BioBaseException if bioBaseError is a BioB_ERROR.</summary>
      internal void CheckResult(BioBaseError bioBaseError) {
        // Success passes silently: nothing is logged and no event is raised.
        if (bioBaseError != BioBaseError.BIOB_SUCCESS) {
          // The sign of the code picks the path: negative codes are errors, positive ones are
          // warnings. BIOB_NOT_SUPPORTED is tested inside this branch, so it is exempted only
          // because it is negative.
          if (bioBaseError < 0) {
            // Don't throw an exception if BioB_ERROR_NOT_SUPPORTED
            if (bioBaseError == BioBaseError.BIOB_NOT_SUPPORTED) {
              // An unsupported call is written to the log as a warning, but it neither throws nor
              // raises the Warning event, so callers carry on as if it had worked.
              BaseSdkWrapper.WriteLogEvent("BioBase.NET Warning:\n" + bioBaseError.ToString(), System.Diagnostics.EventLogEntryType.Warning);
            } else {
          
              BioBaseException bioBaseException = new BioBaseException("BioBase call failed", bioBaseError);

              // Passing true asks for file and line details where available. The trace starts at
              // CheckResult itself, so the logged frames show which wrapper call failed.
              StackTrace stackTrace = new StackTrace(true);
              StringBuilder bld = new StringBuilder();
              foreach (StackFrame frame in stackTrace.GetFrames()) {
                bld.Append(frame.ToString());
              }
              // The log entry is written before the throw, and WriteLogEvent cannot throw
              // SystemException, so the BioBaseException always reaches the caller.
              BaseSdkWrapper.WriteLogEvent("BioBase.NET Error:\n" + bioBaseError.ToString() + "\nStack Trace:\n" + bld,
                  EventLogEntryType.Error);


              throw bioBaseException;
            }
          } else {
            // Positive codes are logged and then passed to Warning subscribers as the code's name;
            // execution continues normally.
            BaseSdkWrapper.WriteLogEvent("BioBase.NET Warning:\n" + bioBaseError.ToString(), EventLogEntryType.Warning);

            FireWarning(bioBaseError.ToString());
          }
        }
      }

      /// <summary>
      /// Writes only when the named event log already exists, so the entry is skipped silently if
      /// it does not. Any SystemException from creating, configuring or writing the log is
      /// discarded, which makes logging a best-effort side effect.
      /// </summary>
      internal static void WriteLogEvent(string message, System.Diagnostics.EventLogEntryType entryType) {
        try {
          using (EventLog eventLog = new EventLog("BrivoVik Technologies")) {
            eventLog.Source = "BioBase.NET";

            if (System.Diagnostics.EventLog.Exists("BrivoVik Technologies")) {
              eventLog.WriteEntry(message, entryType);
            }
          }
        } catch (SystemException)
        {
        }
      }

      private void FireWarning(string message) {
        // Checking for subscribers first avoids a NullReferenceException when nobody has attached
        // to Warning.
        if (Warning != null) {
          Warning(this, new BioBaseWarningEventArgs(message));
        }
      }
  }

  /// <summary>Wraps external calls to unsafe Iris methods and checks return values.</summary>
  internal class IrisSdkWrapper : BaseSdkWrapper {
      internal IrisSdkWrapper() {
      }

      internal override BioBaseError Open() {
        // Logs the location and version of the executing assembly before the SDK is opened.
        System.Reflection.Assembly assm = System.Reflection.Assembly.GetExecutingAssembly();
        System.Reflection.AssemblyName assmName = assm.GetName();
        string msg = "BioBase.NET IScan Essentials Open using " + assm.Location + string.Format(" version:{0}.", assmName.Version);
        WriteLogEvent(msg, System.Diagnostics.EventLogEntryType.Information);

        BioBaseError ret = BioBaseIrisSdkUnsafeMethods.BioB_Open();
        // Waits a fixed 130 ms after the native open, then returns its result unchanged, even a
        // failure.
        System.Threading.Thread.Sleep(130);
        return ret;
      }

      internal override BioBaseError Close() {
        // The native close runs first, so the information entry is logged even if the close
        // failed.
        BioBaseError ret = BioBaseIrisSdkUnsafeMethods.BioB_Close();
        WriteLogEvent("BioBase.NET IScan Essentials Close.", System.Diagnostics.EventLogEntryType.Information);
        return ret;
      }

      internal override BioBaseError GetApiProperties(out string xml) {
        IntPtr intPtr;
        BioBaseError retval = BioBaseIrisSdkUnsafeMethods.BioB_GetAPIProperties(out intPtr);

        // The out value starts as empty rather than null, so a failed call still hands callers a
        // usable string.
        xml = string.Empty;
        // Returns the native code unchanged, with the string filled only when the code is
        // non-negative.
        if (retval >= 0) // Skip if return value is less than zero b/c there's no data to read.
        {
          try {
            xml = Marshal.PtrToStringUni(intPtr);
          } catch (System.ArgumentNullException ane) {
            // " intPtr is null."
            throw new BioBaseException(Properties.Resources.BadPropertiesXml, ane);
          } finally {
            // Freeing in finally releases the native buffer even if the copy throws. The copy must
            // come first, because the string has been copied into managed memory by then and the
            // buffer is no longer needed.
            BioBaseIrisSdkUnsafeMethods.BioB_Free(intPtr);
          }
        }

        return retval;
      }

      internal override BioBaseError GetDeviceCount(ref int deviceCount) {
        // Passes straight through, and the count arrives in the ref argument.
        return BioBaseIrisSdkUnsafeMethods.BioB_GetDeviceCount(ref deviceCount);
      }

      /// <summary>
      /// Follows the same copy-then-free pattern as GetApiProperties, with failures mapped to
      /// BadPropertiesXml.
      /// </summary>
      internal override BioBaseError GetDevicesInfo(out string xml) {
        IntPtr intPtr;
        BioBaseError retval = BioBaseIrisSdkUnsafeMethods.BioB_GetDevicesInfo(out intPtr);

        xml = string.Empty;
        if (retval >= 0) // Skip if return value is less than zero b/c there's no data to read.
        {
          try {
            xml = Marshal.PtrToStringUni(intPtr);
          } catch (System.ArgumentNullException ane) {
            // " intPtr is null."
            throw new BioBaseException(Properties.Resources.BadPropertiesXml, ane);
          } finally {
            BioBaseIrisSdkUnsafeMethods.BioB_Free(intPtr);
          }
        }

        return retval;
      }

      internal override BioBaseError OpenDevice(
          string deviceId,
          bool reset) {
        // The Iris open call takes only the device id, so the reset flag is not passed on.
        return BioBaseIrisSdkUnsafeMethods.BioB_OpenDevice(deviceId);
      }

      internal override BioBaseError CloseDevice(
          string deviceId,
          bool sendToStandby) {
        // The Iris SDK takes no standby flag, so sendToStandby is ignored.
        return BioBaseIrisSdkUnsafeMethods.BioB_CloseDevice(deviceId);
      }

      internal override BioBaseError RegisterDeviceCallback(
          string deviceId,
          IntPtr context,
          BioBaseEvent eventType,
          BioDevice.PreviewCallback callback) {
        // The callback delegate and context pointer are handed to the native SDK as they are.
        return BioBaseIrisSdkUnsafeMethods.BioB_RegisterDeviceCallback(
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
        return BioBaseIrisSdkUnsafeMethods.BioB_RegisterDeviceCallback(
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
        return BioBaseIrisSdkUnsafeMethods.BioB_RegisterDeviceCallback(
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
        return BioBaseIrisSdkUnsafeMethods.BioB_RegisterDeviceCallback(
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
        return BioBaseIrisSdkUnsafeMethods.BioB_RegisterDeviceCallback(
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
        return BioBaseIrisSdkUnsafeMethods.BioB_RegisterDeviceCallback(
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
        return BioBaseIrisSdkUnsafeMethods.BioB_RegisterDeviceCallback(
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
        return BioBaseIrisSdkUnsafeMethods.BioB_RegisterDeviceCallback(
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
        return BioBaseIrisSdkUnsafeMethods.BioB_RegisterDeviceCallback(
            deviceId,
            context,
            eventType,
            callback);
      }
      internal override BioBaseError RegisterDeviceCallback(
          string deviceId,
          IntPtr context,
          BioBaseEvent eventType,
          BioDeviceCollector.DeviceCountCallback callback) {
        return BioBaseIrisSdkUnsafeMethods.BioB_RegisterDeviceCallback(
            deviceId,
            context,
            eventType,
            callback);
      }

      internal override BioBaseError GetProperties(
          string deviceId,
          out string xml) {
        IntPtr intPtr;
        // Same copy-then-free pattern as GetApiProperties; for a negative code the pointer is
        // never read or freed.
        BioBaseError retval = BioBaseIrisSdkUnsafeMethods.BioB_GetProperties(deviceId, out intPtr);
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
            BioBaseIrisSdkUnsafeMethods.BioB_Free(intPtr);
          }
        }

        return retval;
      }

      internal override BioBaseError SetProperties(
          string deviceId,
          string xml) {
        return BioBaseIrisSdkUnsafeMethods.BioB_SetProperties(deviceId, xml);
      }

      internal override BioBaseError GetProperty(
          string deviceId,
          string propertyName,
          out string value) {
        IntPtr intPtr;
        BioBaseError retval;
        // AutoCaptureSetOn is answered here with "true" and success, without asking the device. No
        // native buffer exists on this path, so nothing is freed.
        if (propertyName == "AutoCaptureSetOn") {
          retval = BioBaseError.BIOB_SUCCESS;
          value = "true";
        } else {
          // Other names go to the device. A null-pointer failure from the copy is reported as
          // PropertyNotAvailable rather than BadPropertiesXml.
          retval =
              BioBaseIrisSdkUnsafeMethods.BioB_GetProperty(deviceId, propertyName, out intPtr);

          value = string.Empty;
          if (retval >= 0) {

            try {
              value = Marshal.PtrToStringUni(intPtr);
            } catch (System.ArgumentNullException ane) {

              // " intPtr is null."
              throw new BioBaseException(Properties.Resources.PropertyNotAvailable, ane);
            } finally {
              BioBaseIrisSdkUnsafeMethods.BioB_Free(intPtr);
            }
          }
        }

        return retval;
      }

      internal override BioBaseError SetProperty(
          string deviceId,
          string propertyName,
          string value) {
        BioBaseError retval;
        // Writes to AutoCaptureSetOn report success but discard the value, so a later GetProperty
        // still returns "true".
        if (propertyName == "AutoCaptureSetOn") {
          retval = BioBaseError.BIOB_SUCCESS;
        } else {
          // Any other property write goes to the device, and its result code is returned
          // unchanged.
          retval = BioBaseIrisSdkUnsafeMethods.BioB_SetProperty(deviceId, propertyName, value);
        }
        return retval;
      }

      internal override BioBaseError CancelAcquisition(
          string deviceId) {
        return BioBaseIrisSdkUnsafeMethods.BioB_CancelAcquisition(deviceId);
      }

      internal override BioBaseError BeginAcquisitionProcess(
          string deviceId,
          BiometricPosition position,
          ImpressionType impressionType) {
        // The position and impression type are passed through unchanged; checking them is left to
        // the native SDK.
        return BioBaseIrisSdkUnsafeMethods.BioB_BeginAcquisitionProcess(
          deviceId,
          position,
          impressionType);
      }
      internal override BioBaseError RequestAcquisitionOverride(
          string deviceId) {
        return BioBaseIrisSdkUnsafeMethods.BioB_RequestAcquisitionOverride(deviceId);
      }

      internal override BioBaseError SetOutputData(
          string deviceId,
          BioBaseDeviceOutputData outputData) {
        // The output data object is forwarded directly, and the native SDK decides whether it is
        // valid.
        return BioBaseIrisSdkUnsafeMethods.BioB_SetOutputData(deviceId, outputData);
      }

      internal override BioBaseError SetVisualizationWindow(
          string deviceId,
          IntPtr windowHandle,
          string visualizerName,
          BioBaseOsType osType) {
        // The window handle and OS type are passed to the SDK as they are, with no check here that
        // the handle is valid.
        return BioBaseIrisSdkUnsafeMethods.BioB_SetVisualizationWindow(
          deviceId,
          windowHandle,
          visualizerName,
          osType);
      }
      internal override BioBaseError RenderGraphics(
          string deviceId,
          string xml) {
        return BioBaseIrisSdkUnsafeMethods.BioB_RenderGraphics(deviceId, xml);
      }

      /// <summary>
      /// Gives other code the same buffer release the string-returning methods use internally.
      /// </summary>
      internal override BioBaseError Free(IntPtr ptrLPWStr) {
        return BioBaseIrisSdkUnsafeMethods.BioB_Free(ptrLPWStr);
      }

      internal override BioBaseError IsDeviceOpened(string deviceId, ref bool open) {
        return BioBaseIrisSdkUnsafeMethods.BioB_IsDeviceOpened(deviceId, ref open);
      }
      internal override BioBaseError IsDeviceReady(string deviceId, ref bool ready) {
        return BioBaseIrisSdkUnsafeMethods.BioB_IsDeviceReady(deviceId, ref ready);
      }
      internal override BioBaseError IsDeviceAcquiring(string deviceId, ref bool live) {
        return BioBaseIrisSdkUnsafeMethods.BioB_IsDeviceAcquiring(deviceId, ref live);
      }
  }
}
