using System;
using System.Runtime.InteropServices;

namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// Output for the scanner (LEDs, beeper, display), passed by value to BioB_SetOutputData.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BioBaseDeviceOutputData
    {
        public IntPtr Buffer;
        public int BufferSize;
        public OutputDataFormat FormatType;
        public IntPtr pExtStruct;
        public IntPtr pStructName;
        public int TransactionID;
    }
}
