namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// A warning (a positive result) of an SDK call.
    /// </summary>
    public class BioBaseWarningEventArgs : System.EventArgs
    {
        public BioBaseWarningEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }
}
