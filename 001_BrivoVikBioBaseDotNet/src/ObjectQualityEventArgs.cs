namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// Event handler for object quality reports; see ObjectQualityCode for the meaning of each
    /// value.
    /// </summary>
    public delegate void ObjectQualityEventHandler(object sender, ObjectQualityEventArgs e);
}
