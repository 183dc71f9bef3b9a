/*
 * Reports a request id from the server that does not match; retry allowed, no reactivation.
 */
namespace com.veldelix.activation.exceptions
{
	public class RequestIdMismatch : ActivationException
	{
		public RequestIdMismatch() : base( "The request id returned from the server is not correct.", false, true )
		{
		}
	}
}
