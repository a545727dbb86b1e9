namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// Eventhandler for device count.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void DeviceCountEventHandler(object sender, DeviceCountEventArgs e);
}
