namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// A warning (a positive result) of an SDK call.
    /// </summary>
    public class BioBaseWarningEventArgs : System.EventArgs
    {
        private string m_Message;

        public BioBaseWarningEventArgs(string message)
        {
            m_Message = message;
        }

        public string Message
        {
            get { return m_Message; }
        }
    }
}
