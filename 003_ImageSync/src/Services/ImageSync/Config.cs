/*
 * Reads and writes typed local configuration values by passing every call to DBHelper's local
 * config store. The getters differ only in the type of the default they forward, and each setter
 * overload forwards its value unchanged.
 */
using Velrero.DBWrapper;

namespace Velrero.Services.ImageSync
{
    public static class Config
    {
        public static string GetStringValue(string key, string defaultValue = "")
        {   
            return DBHelper.GetLocalConfigValue(key, defaultValue);
        }

        /// <summary>
        /// The default's type decides which GetLocalConfigValue overload or type argument the
        /// compiler binds, so passing 0 here and 0.0 in GetDoubleValue reads the same key as
        /// different types.
        /// </summary>
        public static int GetIntValue(string key, int defaultValue = 0)
        {
            return DBHelper.GetLocalConfigValue(key, defaultValue);
        }

        public static double GetDoubleValue(string key, double defaultValue = 0)
        {
            return DBHelper.GetLocalConfigValue(key, defaultValue);
        }

        public static bool GetBoolValue(string key, bool defaultValue = false)
        {
            return DBHelper.GetLocalConfigValue(key, defaultValue);
        }

        public static void SetValue(string key, string value)
        {
            DBHelper.SetLocalConfigValue(key, value);
        }

        public static void SetValue(string key, int value)
        {
            DBHelper.SetLocalConfigValue(key, value);
        }

        public static void SetValue(string key, double value)
        {
            DBHelper.SetLocalConfigValue(key, value);
        }

        public static void SetValue(string key, bool value)
        {
            DBHelper.SetLocalConfigValue(key, value);
        }
    }
}
