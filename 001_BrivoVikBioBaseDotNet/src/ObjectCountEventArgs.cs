namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// Event handler for object count results reported during capture.
    /// </summary>
    public delegate void ObjectCountEventHandler(object sender,
        ObjectCountEventArgs e);

    public class ObjectCountEventArgs : System.EventArgs
    {
        public ObjectCountEventArgs(ObjectCountCode objectCount)
        {
            ObjectCount = objectCount;
        }

        public ObjectCountCode ObjectCount { get; private set; }
    }
}
