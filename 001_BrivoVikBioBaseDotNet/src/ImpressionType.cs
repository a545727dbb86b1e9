/*
 * Numbers impression types in blocks by modality: fingers from 0, iris from 500, face from 1000
 * and so on. Unknown and FingerUnknown share the value 0, so converting 0 back to a name may give
 * either one.
 */
namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// Equivalent to BioImpressionTypes.hpp in BioImpressionTypes.h
    /// </summary>
    public enum ImpressionType
    {
        Unknown = 0,
        FingerUnknown = 0, 
        FingerRoll = 1,
        FingerFlat = 2,

        IrisUnknown = 500,
        IrisRegular = 501,
        IrisAtaDistance = 502,

        FaceUnknown = 1000,
        EarUnknown = 3000,
        FaceThermoUnknown = 4000,
        HandThermo = 5000,
        HandVein = 6000,
        HandGeo = 7000,
        Retina = 8000,
        Signature = 9000,
        Voice = 10000
    }
}
