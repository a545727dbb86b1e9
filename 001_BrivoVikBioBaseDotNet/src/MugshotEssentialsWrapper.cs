/*
 * Targets VirtualSdkUnsafeMethods instead of the LScan entry points, reusing what
 * MobileEssentialsWrapper implements and overriding open, close, callback registration,
 * acquisition, visualization and device-state calls. Open and Close log through WriteLogEvent
 * under the virtual Name, so FScanEssentialsWrapper changes only the label in the log. Each
 * override here returns the native code unchanged for the caller to check.
 */
namespace BrivoVik.BioBaseDotNet {
  using System;

  /// <summary>
  /// Wraps external calls of the MugshotEssentials SDK (VirtualSdkUnsafeMethods) and checks return
  /// values. It shares MobileEssentialsWrapper's calls and adds acquisition, visualization and the
  /// device events.
  /// </summary>
  internal class MugshotEssentialsWrapper : MobileEssentialsWrapper {
      internal MugshotEssentialsWrapper() {
      }

      /// <summary>The SDK's name in the event log.</summary>
      protected virtual string Name {
        // Only the event log text uses this; overriding it relabels the Open and Close entries.
        get { return "MugshotEssentials"; }
      }

      /// <summary>
      /// Logs before opening, as the LScan wrapper does; with Name "FScanEssentials" the entry
      /// begins "BioBase.NET FScanEssentials Open using".
      /// </summary>
      internal override BioBaseError Open() {
        System.Reflection.Assembly assm = System.Reflection.Assembly.GetExecutingAssembly();
        System.Reflection.AssemblyName assmName = assm.GetName();
        string msg = "BioBase.NET " + Name + " Open using " + assm.Location + string.Format(" version:{0}.", assmName.Version);
        WriteLogEvent(msg, System.Diagnostics.EventLogEntryType.Information);

        return VirtualSdkUnsafeMethods.BioB_Open();
      }

      /// <summary>
      /// Closes first, then logs under the same name whatever BioB_Close returned.
      /// </summary>
      internal override BioBaseError Close() {
        BioBaseError ret = VirtualSdkUnsafeMethods.BioB_Close();
        WriteLogEvent("BioBase.NET " + Name + " Close.", System.Diagnostics.EventLogEntryType.Information);
        return ret;
      }

      /// <summary>
      /// Each overload passes the delegate on for its native signature; the caller must keep it
      /// referenced while the SDK can call it. Callback shapes not overridden here use the base
      /// wrapper's registration.
      /// </summary>
      internal override BioBaseError RegisterDeviceCallback(
          string deviceId,
          IntPtr context,
          BioBaseEvent eventType,
          BioDevice.PreviewCallback callback) {
        return VirtualSdkUnsafeMethods.BioB_RegisterDeviceCallback(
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
        return VirtualSdkUnsafeMethods.BioB_RegisterDeviceCallback(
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
        return VirtualSdkUnsafeMethods.BioB_RegisterDeviceCallback(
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
        return VirtualSdkUnsafeMethods.BioB_RegisterDeviceCallback(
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
        return VirtualSdkUnsafeMethods.BioB_RegisterDeviceCallback(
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
        return VirtualSdkUnsafeMethods.BioB_RegisterDeviceCallback(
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
        return VirtualSdkUnsafeMethods.BioB_RegisterDeviceCallback(
            deviceId,
            context,
            eventType,
            callback);
      }
      /// <summary>
      /// Registration for the collector's device-count callback on the virtual SDK.
      /// </summary>
      internal override BioBaseError RegisterDeviceCallback(
          string deviceId,
          IntPtr context,
          BioBaseEvent eventType,
          BioDeviceCollector.DeviceCountCallback callback) {
        return VirtualSdkUnsafeMethods.BioB_RegisterDeviceCallback(
            deviceId,
            context,
            eventType,
            callback);
      }

      /// <summary>
      /// Starts acquisition with the requested position and impression type;
      /// RequestAcquisitionOverride below goes to the same native library.
      /// </summary>
      internal override BioBaseError BeginAcquisitionProcess(
          string deviceId,
          BiometricPosition position,
          ImpressionType impressionType) {
        return VirtualSdkUnsafeMethods.BioB_BeginAcquisitionProcess(
          deviceId,
          position,
          impressionType);
      }
      internal override BioBaseError RequestAcquisitionOverride(
          string deviceId) {
        return VirtualSdkUnsafeMethods.BioB_RequestAcquisitionOverride(deviceId);
      }

      /// <summary>
      /// Binds the window handle to the named visualizer in the virtual SDK, with the OS type
      /// alongside.
      /// </summary>
      internal override BioBaseError SetVisualizationWindow(
          string deviceId,
          IntPtr windowHandle,
          string visualizerName,
          BioBaseOsType osType) {
        return VirtualSdkUnsafeMethods.BioB_SetVisualizationWindow(
          deviceId,
          windowHandle,
          visualizerName,
          osType);
      }
      /// <summary>
      /// The graphics XML is sent as given.
      /// </summary>
      internal override BioBaseError RenderGraphics(
          string deviceId,
          string xml) {
        return VirtualSdkUnsafeMethods.BioB_RenderGraphics(deviceId, xml);
      }

      /// <summary>
      /// State queries write into the ref flag and return the native code.
      /// </summary>
      internal override BioBaseError IsDeviceOpened(string deviceId, ref bool open) {
        return VirtualSdkUnsafeMethods.BioB_IsDeviceOpened(deviceId, ref open);
      }
      internal override BioBaseError IsDeviceReady(string deviceId, ref bool ready) {
        return VirtualSdkUnsafeMethods.BioB_IsDeviceReady(deviceId, ref ready);
      }
      internal override BioBaseError IsDeviceAcquiring(string deviceId, ref bool live) {
        return VirtualSdkUnsafeMethods.BioB_IsDeviceAcquiring(deviceId, ref live);
      }
  }

  /// <summary>
  /// The FScanEssentials SDK: the same facial capture calls as MugshotEssentials, through
  /// VirtualSdkUnsafeMethods.
  /// </summary>
  internal class FScanEssentialsWrapper : MugshotEssentialsWrapper {
      internal FScanEssentialsWrapper() {
      }

      /// <summary>
      /// Changes only the name written to the event log; every call goes through the inherited
      /// MugshotEssentialsWrapper overrides.
      /// </summary>
      protected override string Name {
        get { return "FScanEssentials"; }
      }
  }
}
