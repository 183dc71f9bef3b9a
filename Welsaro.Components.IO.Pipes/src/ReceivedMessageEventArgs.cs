using System;

namespace Welsaro.Components.IO.Pipes
{
    #region API DOCUMENTATION (DRAFT)

    #region Class:  ReceivedMessageEventArgs
    /// <summary>
    /// Provides a container for handling an inbound message event.
    /// </summary>
    public class ReceivedMessageEventArgs : EventArgs
    {
        #region Public Constructors:

        /// <summary>
        /// Initializes a new instance of the <see cref="ReceivedMessageEventArgs"/> class.
        /// </summary>
        /// <param name="message">The string message received.</param>
		
        public ReceivedMessageEventArgs(string message)
        {
            // For a text message Buffer stays null and BytesReceived stays zero.
            Message = message;
        }

        /// <summary>
        /// Message stays null here, so each instance carries either text or bytes, never both.
        /// </summary>
        public ReceivedMessageEventArgs(byte[] buffer, int numBytes)
		{
			Buffer = buffer;
			// Stored apart from the array length, so readers should go by this count.
			BytesReceived = numBytes;
		}
		
        #endregion

        #region Public Properties:

        /// <summary>
        /// The string message received.
        /// </summary>
        public string Message
        {
            get;
            set;
        }
        
        public byte[] Buffer
        {
            get;
            set;
        }

        public int BytesReceived
        {
            get;
            set;
        }

        #endregion
    }

    #endregion

    #endregion
}
