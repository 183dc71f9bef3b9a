/*
 * Base exception for activation failures that carries, besides the message, a
 * reactivation-required flag and a can-retry flag; each derived class in this namespace passes
 * fixed values for both to a base constructor.
 */
using System;

namespace com.veldelix.activation.exceptions
{
    public class ActivationException : Exception
    {
        private bool reactivationRequired;
        private bool canRetry;

        public bool ReactivationRequired
        {
            get { return reactivationRequired; }
            set { reactivationRequired = value; }
        }

        public bool CanRetry
        {
            get { return canRetry; }
            set { canRetry = value; }
        }

        public ActivationException( string msg, bool reactivationRequired, bool canRetry ) : base( msg )
        {
            this.reactivationRequired = reactivationRequired;
            this.canRetry = canRetry;
        }

        /// <summary>
        /// Same as the other constructor, but also keeps the causing exception as InnerException.
        /// </summary>
        public ActivationException( string msg, bool reactivationRequired, bool canRetry, Exception innerException ) : base( msg, innerException )
        {
            this.reactivationRequired = reactivationRequired;
            this.canRetry = canRetry;
        }
    }
}
