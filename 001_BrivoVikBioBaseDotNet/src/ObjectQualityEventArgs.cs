namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// Event handler for object quality reports; see ObjectQualityCode for the meaning of each
    /// value.
    /// </summary>
    public delegate void ObjectQualityEventHandler(object sender, ObjectQualityEventArgs e);

    /// <summary>
    /// One quality code for each object the scanner sees.
    /// </summary>
    public class ObjectQualityEventArgs : System.EventArgs
    {
        private ObjectQualityCode[] m_Qualities;

        public ObjectQualityEventArgs(ObjectQualityCode[] qualities)
        {
            m_Qualities = qualities;
        }

        public ObjectQualityCode[] Qualities
        {
            get { return m_Qualities; }
        }
    }
}
