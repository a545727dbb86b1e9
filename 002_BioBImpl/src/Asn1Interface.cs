namespace BioBImpl
{
    public enum Asn1RequestCode
    {
        //Request method codes
        GetSample,                  //GetSample
        GetFrame                    //GetFrame
    }

    public enum Asn1MessageType
    {
        Request,
        Response
    }

    public enum Asn1ErrorCode
    {
        Unknown,
        Success,
        Failed
    }

    public enum Asn1DataFormat
    {
        /// <summary>
        /// Members take the default underlying values 0 to 2 in declaration order, so inserting or
        /// reordering one changes encoded values.
        /// </summary>
        ISO_IEC_19794_4_2005,       //ISO 19794-4:2005 (Fingerprint)
        ISO_IEC_19794_5_2005,       //ISO 19794-5:2005 (Face)
        ISO_IEC_19794_6_2005        //ISO 19794-6:2005 (Iris)
    }

}
