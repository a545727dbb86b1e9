namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// Event handler for device initialization progress reports.
    /// </summary>
    public delegate void InitProgressEventHandler(object sender, InitProgressEventArgs e);

    public class InitProgressEventArgs : System.EventArgs
    {
        public InitProgressEventArgs(int scanType, float progress)
        {
            ScanType = scanType;
            Progress = progress;
        }

        public int ScanType { get; private set; }

        public float Progress { get; private set; }
    }
}
