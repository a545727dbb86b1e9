namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// Remark: This is just a place holder in case event arguments are ever
    /// needed.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void DataAvailableEventHandler(object sender,
        DataAvailableEventArgs e);
}
