namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// Event handler for object count results reported during capture.
    /// </summary>
    public delegate void ObjectCountEventHandler(object sender,
        ObjectCountEventArgs e);
}
