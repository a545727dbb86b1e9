/*
 * Builds the same message layouts as the BER helper with the Asn1Support encoder and decoder.
 * Encoding turns each field into its own element, collects the elements in wire order and wraps
 * them in a sequence, building nested sequences before the outer one. Decoding first unwraps the
 * outer sequence, then reads fields one at a time. Each decode call returns the bytes after the
 * element it read, and those bytes feed the next call, so read order must match write order
 * exactly.
 */
using Asn1Support;
using Asn1Support.Asn1;
using System;

namespace BioBImpl
{
    public static class UidaiAsn1HelperLinux
    {
        public static byte[] EncodeRequest(Asn1RequestMessage rq)
        {
            // Slot order is wire order and must match the reads in DecodeRequest.
            byte[][] tags = new byte[3][];

            tags[0] = Asn1Encoder.EncodeInteger((int)rq.MsgType);
            tags[1] = Asn1Encoder.EncodeInteger((int)rq.ReqCode);
            tags[2] = Asn1Encoder.EncodeString(rq.ReqId);

            return Asn1Encoder.GenASN1DEREncoding(Asn1DataType.Sequence, tags);
        }

        public static Asn1RequestMessage DecodeRequest(byte[] toDecode)
        {
            Asn1RequestMessage rq = new Asn1RequestMessage();

            Asn1DataType containedType = Asn1DataType.Null;
            byte[] contents = null;

            // Only the first element of the buffer is taken; any bytes after the outer sequence
            // are not looked at.
            byte[] remaining = Asn1Decoder.GenASN1DERDecoding(toDecode, ref containedType, ref contents);
            // A buffer that is not a whole sequence, e.g. a request not yet fully received, is
            // refused with an ArgumentException.
            if (containedType != Asn1DataType.Sequence || contents == null)
            {
                throw new ArgumentException("Not an ASN.1 request");
            }
            else
            {
                // The same locals are reused for every field read, so each read overwrites the
                // previous value.
                int number = 0;
                string text = String.Empty;

                // Reading starts from the sequence contents, not from the remaining buffer, so the
                // fields come from inside the sequence.
                remaining = Asn1Decoder.DecodeInteger(contents, ref number);
                rq.MsgType = (Asn1MessageType)number;
                remaining = Asn1Decoder.DecodeInteger(remaining, ref number);
                rq.ReqCode = (Asn1RequestCode)number;
                remaining = Asn1Decoder.DecodeString(remaining, ref text);
                rq.ReqId = text;
            }

            return rq;
        }

        /// <summary>
        /// Inner sequences are built first because they become ready-made elements of the top
        /// sequence.
        /// </summary>
        public static byte[] EncodeResponse(Asn1ResponseMessage rs, Asn1DataFormat format)
        {
            byte[][] tagsData = new byte[2][];

            tagsData[0] = Asn1Encoder.EncodeString(format.ToString());
            // ResData must be set, and the format argument, not ResData.SampleFormat, supplies the
            // format string.
            tagsData[1] = Asn1Encoder.EncodeOctets(rs.ResData.GetSample());

            byte[][] tagsError = new byte[2][];
            tagsError[0] = Asn1Encoder.EncodeInteger((int)rs.ResError.ErrCode);
            tagsError[1] = Asn1Encoder.EncodeInteger(rs.ResError.ErrReason);

            // Top-level order is msgType, resId, error sequence, data sequence; this is the same
            // field order as UidaiAsn1Helper.EncodeResponse.
            byte[][] tagsTop = new byte[4][];

            tagsTop[0] = Asn1Encoder.EncodeInteger((int)rs.MsgType);
            tagsTop[1] = Asn1Encoder.EncodeString(rs.ResId);
            tagsTop[2] = Asn1Encoder.GenASN1DEREncoding(Asn1DataType.Sequence, tagsError);
            tagsTop[3] = Asn1Encoder.GenASN1DEREncoding(Asn1DataType.Sequence, tagsData);

            return Asn1Encoder.GenASN1DEREncoding(Asn1DataType.Sequence, tagsTop);
        }

        public static Asn1ResponseMessage DecodeResponse(byte[] toDecode)
        {
            Asn1ResponseMessage rs = new Asn1ResponseMessage();

            Asn1DataType containedType = Asn1DataType.Null;
            byte[] contents = null;

            byte[] remaining = Asn1Decoder.GenASN1DERDecoding(toDecode, ref containedType, ref contents);
            // A buffer whose first element is not a sequence is refused, just as in DecodeRequest.
            if (containedType != Asn1DataType.Sequence || contents == null)
            {
                throw new ArgumentException("Not an ASN.1 response");
            }
            else
            {
                // top-level tag group
                int number = 0;
                string text = String.Empty;

                // As in DecodeRequest, fields are read from the sequence contents, and each call
                // hands its leftover bytes to the next.
                remaining = Asn1Decoder.DecodeInteger(contents, ref number);
                rs.MsgType = (Asn1MessageType)number;
                remaining = Asn1Decoder.DecodeString(remaining, ref text);
                rs.ResId = text;

                // internal tag group
                remaining = Asn1Decoder.GenASN1DERDecoding(remaining, ref containedType, ref contents);
                // If the next element is not a sequence, no exception is raised and ResError stays
                // null, so callers must check it.
                if (containedType == Asn1DataType.Sequence && contents != null)
                {
                    rs.ResError = new Asn1ErrorInfo();

                    // Inner reads use their own leftover buffer, so remaining still points just
                    // past the whole error sequence for the data group that follows.
                    byte[] groupRemaining = Asn1Decoder.DecodeInteger(contents, ref number);
                    rs.ResError.ErrCode = (Asn1ErrorCode)number;
                    groupRemaining = Asn1Decoder.DecodeInteger(groupRemaining, ref number);
                    rs.ResError.ErrReason = number;
                }

                // internal tag group
                remaining = Asn1Decoder.GenASN1DERDecoding(remaining, ref containedType, ref contents);
                // As with the error group, a missing or non-sequence data group leaves ResData
                // null instead of throwing.
                if (containedType == Asn1DataType.Sequence && contents != null)
                {
                    rs.ResData = new Asn1BiometricSample();

                    string sampleFormat = String.Empty;
                    byte[] groupRemaining = Asn1Decoder.DecodeString(contents, ref sampleFormat);
                    rs.ResData.SampleFormat = sampleFormat;

                    byte[] sample = null;
                    // The octet string's bytes become the sample; sample stays null only if the
                    // decoder does not set it.
                    groupRemaining = Asn1Decoder.DecodeOctets(groupRemaining, ref sample);
                    rs.ResData.SetSample(sample);
                }
            }

            return rs;
        }
    }
}
