using System;
using System.Runtime.Serialization;
using System.Security.Permissions;


namespace BrivoVik.BioBaseDotNet
{
	/// <summary>
	/// BioBaseDotNet Exception
	/// </summary>
	[Serializable]
	public class BioBaseException : Exception
	{

        /// <summary>
        /// Gets the BioBase error associated with this exception.
        /// </summary>
        public BioBaseError BioBaseError
        {
            // Read-only. The code is fixed when the exception is constructed and cannot be changed
            // afterwards.
            get
            {
                return m_BioBaseError;
            }
        }

        /// <summary>
        /// Assigned only by the two constructors that take a BioBaseError. The other constructors
        /// leave it at its type's default, so callers cannot tell "no code given" apart from an
        /// explicit default code.
        /// </summary>
        BioBaseError m_BioBaseError;

		/// <summary>
		/// Creates a BioBase exception.
		/// </summary>
		public BioBaseException() {}

		/// <summary>
		/// Creates a BioBase exception with a message.
		/// </summary>
		/// <param name="message">A message about the exception.</param>
		public BioBaseException( string message ) : base ( message ) 
        {}

        /// <summary>
        /// Creates a BioBase exception with a message.
        /// </summary>
        /// <param name="message">A message about the exception.</param>
        /// <param name="bioBaseError">The <see cref="BioBaseError"/> to be associated with the exception</param>
        public BioBaseException( string message, BioBaseError bioBaseError ) : base ( message ) 
        {
            m_BioBaseError = bioBaseError;
        }

        /// <summary>
        /// Creates a BioBase exception with a message and inner exception.
        /// </summary>
        /// <param name="message">A message about the exception.</param>
        /// <param name="innerException">A reference to an inner exception. </param>
        public BioBaseException(string message, Exception innerException) : base ( message, innerException ) {}

        /// <summary>
        /// Creates a BioBase exception with a message and inner exception.
        /// </summary>
        /// <param name="message">A message about the exception.</param>
        /// <param name="innerException">A reference to an inner exception. </param>
        /// <param name="bioBaseError">The <see cref="BioBaseError"/> to be associated with the exception</param>
        public BioBaseException(string message, Exception innerException, BioBaseError bioBaseError) : base ( message, innerException ) 
        {
            m_BioBaseError = bioBaseError;
        }

		/// <summary> 
		/// Deserialization Constructor.
		/// </summary> 
		/// <param name="info">The SerializationInfo that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
		protected BioBaseException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
            m_BioBaseError = (BioBaseError)info.GetValue("BioBaseError", typeof(BioBaseError));
        }

		/// <summary>
		/// Sets the <see cref="SerializationInfo"/> with information about the exception. 
		/// </summary> 
		/// <param name="info">The SerializationInfo that holds the serialized object data about the Exception being thrown.</param>
		/// <param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
		[SecurityPermission(SecurityAction.Demand, SerializationFormatter=true)]
		public override void GetObjectData( SerializationInfo info, StreamingContext context ) 
        {
			// The base call writes the message, inner exception and stack trace; the error code
			// is added here and read back by the deserialization constructor.
			base.GetObjectData(info, context);
			info.AddValue("BioBaseError", m_BioBaseError);
		}
	}
}
