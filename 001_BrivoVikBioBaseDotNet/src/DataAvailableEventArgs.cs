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
        public DataAvailableEventArgs(BioBaseError status, byte[] data, DataFormat format, bool isFinal, int detectedObjects)
        {
            Status = status;
            Data = data;
            Format = format;
            IsFinal = isFinal;
            DetectedObjects = detectedObjects;
        }

        public BioBaseError Status { get; private set; }

        public byte[] Data { get; private set; }

        public DataFormat Format { get; private set; }

        public bool IsFinal { get; private set; }

        public int DetectedObjects { get; private set; }
    }
}
