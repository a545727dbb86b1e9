/*
 * Chooses when a visualization is shown; PreviewOnly is the default value 0.
 */
namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// (BioWinVisualization.hpp)
    /// </summary>
    public enum VisualDisplayType
    {
        PreviewOnly,
        Result,
        Always
    }
}
