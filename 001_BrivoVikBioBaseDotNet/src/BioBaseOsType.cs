namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// This class wraps CMtchOSType in BioDefs.hpp
    /// </summary>
    public enum BioBaseOsType
    {
        /// <summary>
        /// Values are fixed explicitly and are passed to SetVisualizationWindow.
        /// </summary>
        Win32Os = 0,
        VistaOs = 1,
        LinuxOs = 2,
        SolarisOs = 3
    }
}
