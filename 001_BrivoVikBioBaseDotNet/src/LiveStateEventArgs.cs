namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// Event handler for changes in the live acquisition state.
    /// </summary>
    public delegate void LiveStateEventHandler(object sender, LiveStateEventArgs e);
}
