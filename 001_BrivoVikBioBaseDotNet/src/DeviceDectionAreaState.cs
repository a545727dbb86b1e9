/*
 * Tells whether the detection area must still be cleared or is already clear;
 * BiometricObjectPresentEventArgs carries this state.
 */
namespace BrivoVik.BioBaseDotNet
{
    public enum DeviceDectionAreaState
    {
        ClearObjectFromDetectionArea,
        DetectionAreaClear
    }
}
