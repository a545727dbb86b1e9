namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// Event handler for changes in the live acquisition state.
    /// </summary>
    public delegate void LiveStateEventHandler(object sender, LiveStateEventArgs e);

    /// <summary>
    /// True when the acquisition started, false when it completed.
    /// </summary>
    public class LiveStateEventArgs : System.EventArgs
    {
        private bool m_Live;

        public LiveStateEventArgs(bool live)
        {
            m_Live = live;
        }

        public bool Live
        {
            get { return m_Live; }
        }
    }
}
