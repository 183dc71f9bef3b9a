/*
 * Reports an inactive license; reactivation required, retry not allowed.
 */
namespace com.veldelix.activation.exceptions
{
	public class LicenseNotActive : ActivationException
	{
		public LicenseNotActive() : base( "License is not active", true, false )
		{
		}
	}
}
