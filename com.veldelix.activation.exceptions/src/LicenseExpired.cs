/*
 * Reports an expired license with a caller message; reactivation required, no retry.
 */
namespace com.veldelix.activation.exceptions
{
	public class LicenseExpired : ActivationException
	{
		public LicenseExpired( string msg ) : base( msg, true, false )
		{
		}
	}
}
