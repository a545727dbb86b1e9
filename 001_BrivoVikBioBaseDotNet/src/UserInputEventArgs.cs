namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// Event handler for user input events from the scanner.
    /// </summary>
    public delegate void UserInputEventHandler(object sender, UserInputEventArgs e);

    /// <summary>
    /// The keys pressed on the scanner, as the SDK reports them.
    /// </summary>
    public class UserInputEventArgs : System.EventArgs
    {
        public UserInputEventArgs(string pressedKeys)
        {
            PressedKeys = pressedKeys;
        }

        public string PressedKeys { get; private set; }
    }
}
