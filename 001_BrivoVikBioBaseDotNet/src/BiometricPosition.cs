namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// Bitmap counterpart - Equivalent to EFT FPP extension class spec
    /// </summary>
    public enum BiometricPosition
    {
        /// <summary>
        /// Values 11, 12 and 17 to 19 are not defined. The values are passed on as numbers, so they
        /// must not be renumbered.
        /// </summary>
        UnknownFinger = 0,
        RightThumb = 1,
        RightIndex = 2,
        RightMiddle = 3,
        RightRing = 4,
        RightLittle = 5,
        LeftThumb = 6,
        LeftIndex = 7,
        LeftMiddle = 8,
        LeftRing = 9,
        LeftLittle = 10,
        RightFourFingers = 13,
        LeftFourFingers = 14,
        TwoThumbs = 15,
        /// <summary>
        /// Equivalent to Flat Two Finger FIPS 201 finger position.
        /// </summary>
        TwoFingers = 16,
        UnknownPalm = 20,
        PalmRightFull = 21,
        PalmRightWriters = 22,
        PalmLeftFull  = 23, // 23 – LEFT PALM (FULL)
        PalmLeftWriters = 24, // LEFT PALM (WRITERS)
        PalmRightLower = 25, // RIGHT LOWER PALM
        PalmRightUpper = 26, // RIGHT UPPER PALM
        PalmLeftLower = 27, // LEFT LOWER PALM
        PalmLeftUpper = 28, // LEFT UPPER PALM
        /// <summary>
        /// Each modality starts on its own base (500 iris, 1000 face, 3000 ear and so on), which
        /// matches the ImpressionType values.
        /// </summary>
        UnknownIris = 500, // UNKNOWN IRIS
        IrisLeft	   = 501, // LEFT IRIS
        IrisRight  = 502,  // RIGHT IRIS
        IrisBoth   = 503, // BOTH IRISES

        UnknownFace = 1000, // “UNKNOWN FACE”,
        UnknownEar = 3000, // “UNKNOWN EAR”,
        UnknownFaceThermo = 4000, // “UNKNOWN FACE-THERMO”,
        UnknownHandThermo = 5000, // “UNKNOWN HAND-THERMO”,
        UnknownHandVein = 6000, // “UNKNOWN HAND-VEIN”,
        UnknownHandGeo = 7000, // “UNKNOWN HAND-GEOMETRY”,
        UnknownRetina = 8000, // “UNKNOWN RETINA”,
        UnknownSignature = 9000, // “UNKNOWN SIGNATURE/SIGN”,
        UnknownVoice = 10000, // “UNKNOWN VOICE”,
    }
}
