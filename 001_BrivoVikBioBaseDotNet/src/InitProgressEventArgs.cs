/*
 * Carries one initialization progress report: a scan type as a plain integer and a progress value
 * as a float. Both are set once in the constructor and can then only be read.
 */
namespace BrivoVik.BioBaseDotNet
{
    public delegate void InitProgressEventHandler(object sender, InitProgressEventArgs e);

    public class InitProgressEventArgs : System.EventArgs
    {
        private int m_ScanType;
        private float m_Progress;

        public InitProgressEventArgs(int scanType, float progress)
        {
            m_ScanType = scanType;
            m_Progress = progress;
        }

        public int ScanType
        {
            get { return m_ScanType; }
        }

        public float Progress
        {
            get { return m_Progress; }
        }
    }
}
