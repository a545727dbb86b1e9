/*
 * Exception holding an integer error code, shown in hex in its message and traced when created.
 */
using System;
using Libraries.Tracing;

namespace BioBXml
{
    public class BioBaseError : Exception
    {
        TTrace _tt = new TTrace("BioBaseError");
        /// <summary>
        /// For example, 65538 gives the message "BioBase Error 0x10002".
        /// </summary>
        public BioBaseError(int errorCode)
            : base("BioBase Error 0x" + errorCode.ToString("X"))
        {
            this.ErrorCode = errorCode;

            _tt.TraceUnhandledException(this);
        }

        public int ErrorCode
        {
            get;
            private set;
        }
    }
}
