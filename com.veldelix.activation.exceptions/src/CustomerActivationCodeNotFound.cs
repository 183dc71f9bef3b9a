/*
 * Reports a customer activation code that was not found, with a caller message; reactivation
 * required, no retry.
 */
namespace com.veldelix.activation.exceptions
{
	public class CustomerActivationCodeNotFound : ActivationException
	{
		public CustomerActivationCodeNotFound( string msg ) : base( msg, true, false )
		{
		}
	}
}
