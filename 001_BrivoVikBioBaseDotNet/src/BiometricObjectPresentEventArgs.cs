namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// Need to pass an object since get events happen out of band
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void BiometricObjectPresentEventHandler(object sender, BiometricObjectPresentEventArgs e);

    public class BiometricObjectPresentEventArgs : System.EventArgs
    {
        public BiometricObjectPresentEventArgs(DeviceDectionAreaState state)
        {
            State = state;
        }

        public DeviceDectionAreaState State { get; private set; }
    }
}
