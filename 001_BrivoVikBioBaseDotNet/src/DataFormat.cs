/*
 * Tags the format of the bytes that DataAvailableEventArgs delivers.
 */
namespace BrivoVik.BioBaseDotNet
{
    public enum DataFormat
    {
        IIR = 0,
        FIR = 1,
        FAC = 2
    }
}
