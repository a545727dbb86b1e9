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
        private DeviceDectionAreaState m_State;

        public BiometricObjectPresentEventArgs(DeviceDectionAreaState state)
        {
            m_State = state;
        }

        public DeviceDectionAreaState State
        {
            get { return m_State; }
        }
    }
}
