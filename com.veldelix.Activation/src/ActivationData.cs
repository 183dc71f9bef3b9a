/*
 * Holds the result of one successful activation response: the response parser fills every field
 * through the constructor, and callers read them back through the properties. The only computed
 * value is ActivationValidUntilUTC, which is derived on each read from the stored local
 * valid-until time.
 */
using System;

namespace com.veldelix.Activation
{
    public class ActivationData
    {
        private string _activationCode;
        private string _userRightsXml;
        private string _settingsXml;
        private DateTime _activationValidUntil;
        /// <summary>
        /// False means the parser could not read a valid-until date, and _activationValidUntil then
        /// holds only the moment of parsing.
        /// </summary>
        private bool _activationValidUntilIsValid;
        /// <summary>
        /// Set to -1 when the response carried no activationsRemaining attribute.
        /// </summary>
        private int _activationsRemaining;
        private DateTime _licenseExpires;
        /// <summary>
        /// Kept separately, not derived from _licenseExpires.
        /// </summary>
        private DateTime _licenseExpiresUTC;

        public bool ActivationValidUntilIsValid { get { return _activationValidUntilIsValid; } set { _activationValidUntilIsValid = value; } }

        public ActivationData( string activationCode, string userRightsXml, string settingsXml, DateTime activationValidUntil,
            bool activationValidUntilIsValid, int activationsRemaining, DateTime licenseExpires, DateTime licenseExpiresUTC )
        {
            _activationCode = activationCode;
            _userRightsXml = userRightsXml;
            _settingsXml = settingsXml;
            _activationValidUntil = activationValidUntil;
            _activationValidUntilIsValid = activationValidUntilIsValid;
            _activationsRemaining = activationsRemaining;
            _licenseExpires = licenseExpires;
            _licenseExpiresUTC = licenseExpiresUTC;
        }

        public string ActivationCode { get { return _activationCode; } set { _activationCode = value; } }

        public string UserRightsXml { get { return _userRightsXml; } set { _userRightsXml = value; } }

        public string SettingsXml { get { return _settingsXml; } set { _settingsXml = value; } }

        public DateTime ActivationValidUntil { get { return _activationValidUntil; } set { _activationValidUntil = value; } }
        
        /// <summary>
        /// Treats the stored value as local time whatever its Kind, so at UTC+2 a stored 12:00
        /// returns 10:00 UTC.
        /// </summary>
        public DateTime ActivationValidUntilUTC { get { return DateTime.SpecifyKind(_activationValidUntil, DateTimeKind.Local).ToUniversalTime();  } }

        public int ActivationsRemaining { get { return _activationsRemaining; } set { _activationsRemaining = value; } }

        public DateTime LicenseExpires { get { return _licenseExpires; } set { _licenseExpires = value; } }

        public DateTime LicenseExpiresUTC { get { return _licenseExpiresUTC; } set { _licenseExpiresUTC = value; } }
    }
}
