namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// Notification when the output command has been completed.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void OutputCommandCompletedEventHandler(object sender, OutputCommandCompletedEventArgs e);

    public class OutputCommandCompletedEventArgs : System.EventArgs
    {
    }
}
