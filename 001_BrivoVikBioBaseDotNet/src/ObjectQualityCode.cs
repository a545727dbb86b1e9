namespace BrivoVik.BioBaseDotNet
{
    public enum ObjectQualityCode
    {
        /// <summary>
        /// Zero means no object is present; only Good (1) is an acceptable result.
        /// </summary>
        NotPresent = 0, // The object is not present
        Good       = 1,       // The object is present and the quality is good
        TooLight   = 2,    // The object is too light (no pressure applied)
        TooDark    = 3,     // The object is too dark (too much pressure applied)
        BadShape   = 4,    // The object does not have a good shape (partial, or wrong shape for a finger)
        BadPosition   = 5, // The object does not cover the detection area.  
                           // There is probably too much margin around the captured data.
        CoreNotFound  = 6,    // The object is present but not located around the prism but more off to the side
        /// <summary>
        /// Tracking marks a finger that is not live. It is not a placement fault like the other
        /// codes.
        /// </summary>
        Tracking           = 7,    // This is the specific quality we send to indicate a non-live finger
                                   // when using the "classic" - NEXT_LIVE state. This is good to know
                                   // when debugging live proofing mode.
        TooHigh            = 8,    // To high up on the platen. *Un-official* Experimental.
        /// <summary>
        /// Unlike the other Too* codes, TooLeft is also used to signal a segmentation exception, so
        /// a handler cannot treat it as placement alone.
        /// </summary>
        TooLeft            = 9,    // To far to the left on the platen. Used to indicate segmentation exception
        TooRight           = 10,   // To far to the right on the platen. *Un-official* Experimental.
        TooLow             = 11,    // To low on the platen. *Un-official* Experimental.
    }
}
