/*
 * Persists the signed-in user's id and email, an app instance id and a company id as key/value
 * pairs in the platform settings store reached through CrossSettings.Current. Each property reads
 * with GetValueOrDefault and writes with AddOrUpdateValue, so values outlive the app process, and
 * a key never written reads back as Guid.Empty, an empty string or -1.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System;
using System.Collections.Generic;

namespace DorsaNo.Helpers
{
    public static class Settings
    {
        /// <summary>
        /// Fetched on every access rather than cached in a field.
        /// </summary>
        private static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        private static readonly string _settingsDefault = string.Empty;

        #region Setting Constants

        private const string _userIdKey = "userId";
        /// <summary>
        /// UserEmail is stored under "username"; renaming this key would make values already saved
        /// unreachable.
        /// </summary>
        private const string _userEmailKey = "username";
        private const string _appInstanceId = "appInstanceId";
        private const string _companySettingsKey = "company";

        #endregion

        public static Guid UserId
        {
            get
            {
                return AppSettings.GetValueOrDefault(_userIdKey, Guid.Empty);
            }
            set
            {
                AppSettings.AddOrUpdateValue(_userIdKey, value);
            }
        }

        public static string UserEmail
        {
            get
            {
                return AppSettings.GetValueOrDefault(_userEmailKey, _settingsDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(_userEmailKey, value);
            }
        }

        public static Guid AppInstanceId
        {
            get
            {
                return AppSettings.GetValueOrDefault(_appInstanceId, Guid.Empty);
            }
            set
            {
                AppSettings.AddOrUpdateValue(_appInstanceId, value);
            }
        }

        public static int CompanyId
        {
            get
            {
                // -1 stands for no company stored yet.
                return AppSettings.GetValueOrDefault(_companySettingsKey, -1);
            }
            set
            {
                AppSettings.AddOrUpdateValue(_companySettingsKey, value);
            }
        }
    }
}
