/*
 * Converts request and response messages to and from BER bytes with BerConverter from
 * System.DirectoryServices.Protocols. A request is one sequence of two integers and a string. A
 * response is a sequence of an integer, a string, a nested sequence of two integers and a nested
 * sequence of a string and an octet string. Each decode format mirrors its encode format field by
 * field, so changing one layout means changing both. Decoding failures are rethrown as
 * ArgumentException.
 */
using System;
using System.DirectoryServices.Protocols;

namespace BioBImpl
{
    public static class UidaiAsn1Helper
    {
        public static byte[] EncodeRequest(Asn1RequestMessage rq)
        {
            int msgType = (int)rq.MsgType;
            int reqCode = (int)rq.ReqCode;
            string reqId = rq.ReqId;
            object[] vals = { msgType, reqCode, reqId };
            // In the format, braces open and close a sequence, "i" writes an integer and "s"
            // writes the string as an octet string.
            return BerConverter.Encode("{iis}", vals);
        }

        public static Asn1RequestMessage DecodeRequest(byte[] toDecode)
        {
            Asn1RequestMessage rq = new Asn1RequestMessage();
            try
            {
                // "a" reads back the octet string written by "s" as a string, in the same order as
                // EncodeRequest.
                object[] vals = BerConverter.Decode("{iia}", toDecode);
                rq.MsgType = (Asn1MessageType)vals[0];
                rq.ReqCode = (Asn1RequestCode)vals[1];
                rq.ReqId = (string)vals[2];
            }
            catch (BerConversionException e)
            {
                // A buffer that does not decode is refused, as a null buffer is, with an
                // ArgumentException.
                throw new ArgumentException(e.Message, e);
            }

            return rq;
        }

        public static byte[] EncodeResponse(Asn1ResponseMessage rs, Asn1DataFormat format)
        {
            int msgType = (int)rs.MsgType;
            string resId = rs.ResId;
            // ResError and ResData must both be set; a null one fails here with
            // NullReferenceException.
            int resErrCode = (int)rs.ResError.ErrCode;
            int resErrReason = rs.ResError.ErrReason;
            // The sample format is taken from the format argument, so ResData.SampleFormat is not
            // what gets written.
            string resSampleType = format.ToString();
            byte[] resSample = rs.ResData.GetSample();
            object[] vals = { msgType, resId, resErrCode, resErrReason, resSampleType, resSample };
            // "o" writes the byte array as an octet string, so the layout is {msgType resId
            // {errCode errReason} {format sample}}.
            return BerConverter.Encode("{is{ii}{so}}", vals);
        }

        public static Asn1ResponseMessage DecodeResponse(byte[] toDecode)
        {
            Asn1ResponseMessage rs = new Asn1ResponseMessage();
            try
            {
                // "O" reads the octet string back as a byte array, matching the "o" used by
                // EncodeResponse.
                object[] vals = BerConverter.Decode("{ia{ii}{aO}}", toDecode);
                rs.MsgType = (Asn1MessageType)vals[0];
                rs.ResId = (string)vals[1];
                rs.ResError = new Asn1ErrorInfo();
                rs.ResError.ErrCode = (Asn1ErrorCode)vals[2];
                rs.ResError.ErrReason = (int)vals[3];
                rs.ResData = new Asn1BiometricSample();
                rs.ResData.SampleFormat = (string)vals[4];
                rs.ResData.SetSample((byte[])vals[5]);
            }
            catch (BerConversionException e)
            {
                // A buffer that does not decode is refused, as a null buffer is, with an
                // ArgumentException.
                throw new ArgumentException(e.Message, e);
            }

            return rs;
        }
    }
}
