namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// Eventhandler for device count.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void DeviceCountEventHandler(object sender, DeviceCountEventArgs e);

    /// <summary>
    /// The number of devices the SDK now reports.
    /// </summary>
    public class DeviceCountEventArgs : System.EventArgs
    {
        private int m_Count;

        public DeviceCountEventArgs(int count)
        {
            m_Count = count;
        }

        public int Count
        {
            get { return m_Count; }
        }
    }
}
