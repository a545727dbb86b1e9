namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// Remark: This is just a place holder in case event arguments are ever
    /// needed.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void DataAvailableEventHandler(object sender,
        DataAvailableEventArgs e);

    /// <summary>
    /// The data a finished acquisition delivers.
    /// </summary>
    public class DataAvailableEventArgs : System.EventArgs
    {
        private BioBaseError m_Status;
        private byte[] m_Data;
        private DataFormat m_Format;
        private bool m_IsFinal;
        private int m_DetectedObjects;

        public DataAvailableEventArgs(BioBaseError status, byte[] data, DataFormat format, bool isFinal, int detectedObjects)
        {
            m_Status = status;
            m_Data = data;
            m_Format = format;
            m_IsFinal = isFinal;
            m_DetectedObjects = detectedObjects;
        }

        public BioBaseError Status
        {
            get { return m_Status; }
        }

        public byte[] Data
        {
            get { return m_Data; }
        }

        public DataFormat Format
        {
            get { return m_Format; }
        }

        public bool IsFinal
        {
            get { return m_IsFinal; }
        }

        public int DetectedObjects
        {
            get { return m_DetectedObjects; }
        }
    }
}
