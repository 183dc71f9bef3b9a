/*
 * Reports that no activation was found for this client; sets neither the reactivation nor the
 * retry flag.
 */
namespace com.veldelix.activation.exceptions
{
	public class NoActivationFoundForClient : ActivationException
	{
		public NoActivationFoundForClient() : base( "Could not find activation for this client.", false, false )
		{
		}
	}
}
