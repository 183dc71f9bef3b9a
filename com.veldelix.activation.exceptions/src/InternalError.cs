/*
 * Reports an internal server error; reactivation not required, retry allowed.
 */
namespace com.veldelix.activation.exceptions
{
	public class InternalError : ActivationException
	{
		public InternalError() : base( "An internal server error occurred.", false, true )
		{
		}
	}
}
