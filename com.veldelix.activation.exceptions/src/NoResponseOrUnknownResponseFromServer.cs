/*
 * Reports a missing or unrecognised activation server response; reactivation not required, retry
 * allowed.
 */
namespace com.veldelix.activation.exceptions
{
	public class NoResponseOrUnknownResponseFromServer : ActivationException
	{
		public NoResponseOrUnknownResponseFromServer() : base( "Missing or invalid activation server response", false, true )
		{
		}
	}
}
