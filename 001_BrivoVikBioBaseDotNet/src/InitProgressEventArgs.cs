namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// Event handler for device initialization progress reports.
    /// </summary>
    public delegate void InitProgressEventHandler(object sender, InitProgressEventArgs e);
}
