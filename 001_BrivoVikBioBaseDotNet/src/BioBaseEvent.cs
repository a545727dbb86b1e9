/*
 * Lists the internal kinds of SDK notification that the RegisterDeviceCallback overloads take as
 * their eventType argument.
 */
namespace BrivoVik.BioBaseDotNet
{
    internal enum BioBaseEvent
    {
        InitProgress,
        Preview,
        BiomObjectQuality,
        BiomObjectCount,
        ScannerUserInput,
        ScannerUserOutput,
        AcquisitionStarted,
        AcquisitionCompleted,
        DataAvailable,
        ScannerDisconnected,
        ScannerConnect,
        ScannerReconnect,
        BiomObjectDetected,
        DeviceCount
    }
}
