/*
 * Reports an expired activation with a caller message; reactivation required, no retry.
 */
namespace com.veldelix.activation.exceptions
{
	public class ActivationExpired : ActivationException
	{
		public ActivationExpired( string msg ) : base( msg, true, false )
		{
		}
	}
}
