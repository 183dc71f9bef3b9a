/*
 * Holds one handset's identity and version strings, with a display form that appends whichever
 * versions are set.
 */
using System;
using System.Text;

namespace Datum.Project
{
	public class ProjectHandset
	{
		public Guid _handsetID;
		public string _IMEI;
		public string _softwareVersion;
		public string _hardwareVersion;
		public DateTime _lastUsed;

		public ProjectHandset(Guid handsetID, string IMEI, string hardwareVersion, string softwareVersion)
		{
			_handsetID = handsetID;
			_IMEI = IMEI;
			_softwareVersion = softwareVersion;
			_hardwareVersion = hardwareVersion;
			// new DateTime(0) equals DateTime.MinValue, the starting value before any use is
			// recorded.
			_lastUsed = new DateTime(0);

		}

		override public string ToString()
		{
			return _IMEI;
		}

		/// <summary>
		/// Return the string that is to be displayed in the ListView for this handset.
		/// </summary>
		public string IdentificationString
		{
			get
			{
				StringBuilder sb = new StringBuilder(_IMEI);
				// For example, IMEI 123 with SW 2.1 and no HW gives "123     (SW: 2.1; )". With
				// neither version set, only the IMEI is returned.
				if (!string.IsNullOrEmpty(_softwareVersion) || !string.IsNullOrEmpty(_hardwareVersion))
				{
					sb.Append("     (");
					
					if(!string.IsNullOrEmpty(_softwareVersion))
						sb.Append($"SW: {_softwareVersion}; ");
					
					if (!string.IsNullOrEmpty(_hardwareVersion))
						sb.Append($"HW: {_hardwareVersion}");

					sb.Append(")");
				}

				return sb.ToString();
			}
		}
	}	
}
