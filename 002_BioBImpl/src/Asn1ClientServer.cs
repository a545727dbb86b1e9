/*
 * Plain holders for the request and response messages that the ASN.1 helpers encode and decode; a
 * response nests an error code/reason pair and a biometric sample whose bytes pass through
 * SetSample and GetSample.
 */
namespace BioBImpl
{
    public class Asn1RequestMessage
    {
        public Asn1MessageType MsgType { get; set; }
        public Asn1RequestCode ReqCode { get; set; }
        public string ReqId { get; set; }
    }

    public class Asn1ResponseMessage
    {
        public Asn1MessageType MsgType { get; set; }
        public string ResId { get; set; }
        public Asn1ErrorInfo ResError { get; set; }
        public Asn1BiometricSample ResData { get; set; }
    }

    public class Asn1ErrorInfo
    {
        public Asn1ErrorCode ErrCode { get; set; }
        public int ErrReason { get; set; }
    }

    public class Asn1BiometricSample
    {
        /// <summary>
        /// The array is kept by reference, so later changes the caller makes to it show through
        /// GetSample.
        /// </summary>
        private byte[] _data;

        public string SampleFormat { get; set; }

        public void SetSample(byte[] data) { _data = data; }
        public byte[] GetSample() { return _data; }
    }
}
