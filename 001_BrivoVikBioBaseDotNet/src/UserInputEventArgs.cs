namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// Event handler for user input events from the scanner.
    /// </summary>
    public delegate void UserInputEventHandler(object sender, UserInputEventArgs e);
}
