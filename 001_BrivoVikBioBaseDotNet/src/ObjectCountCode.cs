/*
 * Says whether the scanner saw the right number of objects; 0 means the count is fine.
 */
namespace BrivoVik.BioBaseDotNet
{
    public enum ObjectCountCode
    {
        CountOk = 0,
        TooManyObjects = 1,
        TooFewObjects = 2
    }
}
