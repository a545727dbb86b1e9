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
        public LiveStateEventArgs(bool live)
        {
            Live = live;
        }

        public bool Live { get; private set; }
    }
}
