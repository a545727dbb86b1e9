/*
 * Numbers the output formats from 0 to 7; IIR and FIR keep the same values they have in
 * DataFormat.
 */
namespace BrivoVik.BioBaseDotNet
{
    public enum OutputDataFormat
    {
        IIR =       0,
        FIR =       1,
        BitmapInfo =2,
        Bmp=        3,
        Jpg=        4,
        Png=        5,
        Wav        =6,
        XML=7
    }
}
