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
        private string m_PressedKeys;

        public UserInputEventArgs(string pressedKeys)
        {
            m_PressedKeys = pressedKeys;
        }

        public string PressedKeys
        {
            get { return m_PressedKeys; }
        }
    }
}
