/*
 * Reports an unsupported activation server version; reactivation not required, retry allowed.
 */
namespace com.veldelix.activation.exceptions
{
	public class UnsupportedActivationServerVersion : ActivationException
	{
		public UnsupportedActivationServerVersion() : base( "Unsupported activation server version.", false, true )
		{
		}
	}
}
