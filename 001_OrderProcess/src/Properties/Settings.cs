using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;

namespace OrderProcess.Properties
{
    /// <summary>
    /// The user's settings; the defaults are also in App.config's userSettings.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the one shared instance so that its values are read and written under
        /// a lock from any thread.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string UserID
        {
            get { return (string)this["UserID"]; }
            set { this["UserID"] = value; }
        }

        /// <summary>
        /// The stored value is Base64 of DPAPI-encrypted UTF-8 bytes, so only the same Windows user
        /// can read it back.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Password
        {
            // Stored encrypted for the current Windows user; an entry saved as plain text before
            // is read as it is.
            get { return Unprotect((string)this["Password"]); }
            set { this["Password"] = Protect(value); }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SellerID
        {
            get { return (string)this["SellerID"]; }
            set { this["SellerID"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string MarketPlaceID
        {
            get { return (string)this["MarketPlaceID"]; }
            set { this["MarketPlaceID"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Professional")]
        public string AccountType
        {
            get { return (string)this["AccountType"]; }
            set { this["AccountType"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public string Days
        {
            get { return (string)this["Days"]; }
            set { this["Days"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public decimal PackageWeight
        {
            get { return (decimal)this["PackageWeight"]; }
            set { this["PackageWeight"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string DazzlePath
        {
            get { return (string)this["DazzlePath"]; }
            set { this["DazzlePath"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string DefaultExportPath
        {
            get { return (string)this["DefaultExportPath"]; }
            set { this["DefaultExportPath"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string DefaultImportPath
        {
            get { return (string)this["DefaultImportPath"]; }
            set { this["DefaultImportPath"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsUpdateRequired
        {
            get { return (bool)this["IsUpdateRequired"]; }
            set { this["IsUpdateRequired"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("14")]
        public int PackSlipFontSize
        {
            get { return (int)this["PackSlipFontSize"]; }
            set { this["PackSlipFontSize"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("14")]
        public int PickListFontSize
        {
            get { return (int)this["PickListFontSize"]; }
            set { this["PickListFontSize"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool TestLabel
        {
            get { return (bool)this["TestLabel"]; }
            set { this["TestLabel"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Lbs")]
        public string WeightColumnHeader
        {
            get { return (string)this["WeightColumnHeader"]; }
            set { this["WeightColumnHeader"] = value; }
        }

        /// <summary>
        /// Encrypts the password for the current Windows user (DPAPI), as Base64 text.
        /// </summary>
        static string Protect(string password)
        {
            // Null and empty are stored as they are, without encryption, and Unprotect returns
            // them unchanged.
            return string.IsNullOrEmpty(password) ? password
                : Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser));
        }

        static string Unprotect(string stored)
        {
            try
            {
                // The null entropy and CurrentUser scope must match Protect, or decryption throws.
                return string.IsNullOrEmpty(stored) ? stored
                    : Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser));
            }
            catch (FormatException)
            {
                // Text that is not Base64, such as a password saved before encryption, comes back
                // unchanged.
                return stored;
            }
            catch (CryptographicException)
            {
                // Text that is valid Base64 but does not decrypt for this user comes back as
                // stored as well. This covers a plain password such as "abcd" and data written
                // under another account.
                return stored;
            }
        }
    }
}
