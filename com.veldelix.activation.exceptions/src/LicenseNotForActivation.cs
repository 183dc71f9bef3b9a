/*
 * Reports a customer activation code not valid for this application; sets both the reactivation
 * and retry flags.
 */
namespace com.veldelix.activation.exceptions
{
	public class LicenseNotForActivation : ActivationException
	{
		public LicenseNotForActivation() : base( "The customer activation code is not valid for this application", true, true )
		{
		}
	}
}
