/*
 * Reports an invalid activation; reactivation required, retry not allowed.
 */
namespace com.veldelix.activation.exceptions
{
	public class InvalidActivation : ActivationException
	{
		public InvalidActivation() : base( "This activation is not valid", true, false )
		{
		}
	}
}
