/*
 * Reports that no licenses are left, with a caller message; reactivation not required, retry
 * allowed.
 */
namespace com.veldelix.activation.exceptions
{
	public class NoMoreLicensesException : ActivationException
	{
		public NoMoreLicensesException( string msg ) : base( msg, false, true )
		{
		}
	}
}
