using System;

namespace Welsaro.Datum.Components.AdaptiveUDP
{
    /// <summary>
    /// This class represents exceptions that occur within the Adaptive UDP URI implementation.
    /// 
    /// You can obtain the error code by casting an <see cref="Exception" /> as an <see cref="AUDPException" />,
    /// and then access the <see cref="AUDPException.ErrorCode">ErrorCode</see> property.
    /// </summary>
    public class AUDPException : Exception
    {
        /// <summary>
        /// Constructor: Instantiates a new instance of the AUDPException class.
        /// </summary>
        /// <param name="message">The description of the error that occured.</param>
        /// <param name="errorCode">The error code.</param>
        public AUDPException(String message, Int32 errorCode)
            : base(message)
        {
            // ErrorCode is a public field rather than a read-only property, so any holder of the
            // exception can overwrite it after construction; the value read after catching is
            // whatever was last assigned.
            this.ErrorCode = errorCode;
        }

        /// <summary>
        /// The underlying error code.
        /// </summary>
        public Int32 ErrorCode;
    }
}
