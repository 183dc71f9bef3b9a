/*
 * Reports a missing parameter with a caller message; sets neither the reactivation nor the retry
 * flag.
 */
namespace com.veldelix.activation.exceptions
{
	public class MissingParameter : ActivationException
	{
		public MissingParameter( string msg ) : base( msg, false, false )
		{
		}
	}
}
