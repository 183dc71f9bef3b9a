/*
 * Reports that the client does not own the activation; reactivation required, no retry.
 */
namespace com.veldelix.activation.exceptions
{
	public class ClientMismatchException : ActivationException
	{
		public ClientMismatchException() : base( "The client does not own this activation.", true, false )
		{
		}
	}
}
