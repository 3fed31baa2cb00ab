/*
 * Reads and writes package-management UI settings in the option storage: a store login name and
 * password, a rating reminder date and an auto-update search flag. Each property fetches its
 * IOptionKey again on every access through CreateSubKey. Credentials are kept encrypted with
 * Encryption, using a key built from a fixed prefix plus the current user's domain and name.
 * Values saved under one user account therefore typically come back empty under another.
 */
using System;
using System.Linq;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;


namespace PELTELOR.ElreVia.PackageManagementUI
{
    public class OptionHelper
    {
        private static readonly string SUB_KEY_AUTO_UPDATE = "{114634DE-FAC0-4F08-99FB-B885A9D19FD0}";
        private static readonly string AUTO_UPDATE_SEARCH = "AutoUpdateSearch";
        private static readonly string SUB_KEY_STORE_LOGIN = "{D98E5B05-EF4B-44FE-BF6A-B8C463973EC4}";
        private static readonly string STORE_LOGINNAME = "{F2295B70-656B-4CED-89C4-494C1A9A164A}";
        private static readonly string STORE_PASSWORD = "{4E36A030-C345-46D7-BE11-7DED412A9ED5}";
        private static readonly string SUB_KEY_RATING_SCHEDULER = "{717FF764-BC0D-4052-A7CF-BF5059A78206}";
        private static readonly string REMINDER_DATE = "ReminderDate";

        public static string StoreLoginname
        {
            get
            {
                // The HasValue check with the type guards the cast below; if no string is stored,
                // an empty string is returned.
                if (OptionKeyStoreLogin.HasValue(STORE_LOGINNAME, typeof(string)))
                {
                    return Encryption.DecryptString((string)OptionKeyStoreLogin[STORE_LOGINNAME], GetKey());
                }
                return string.Empty;
            }
            set
            {
                // A null or empty value is stored as an empty string, because EncryptString
                // returns one for such input.
                OptionKeyStoreLogin[STORE_LOGINNAME] = Encryption.EncryptString(value, GetKey());
            }
        }

        public static string StorePassword
        {
            get
            {
                if (OptionKeyStoreLogin.HasValue(STORE_PASSWORD, typeof(string)))
                {
                    return Encryption.DecryptString((string)OptionKeyStoreLogin[STORE_PASSWORD], GetKey());
                }
                return string.Empty;
            }
            set
            {
                OptionKeyStoreLogin[STORE_PASSWORD] = Encryption.EncryptString(value, GetKey());
            }
        }

        /// <summary>
        /// True only when both values decrypt to non-empty text; a stored value that fails to
        /// decrypt counts as absent.
        /// </summary>
        public static bool HasAccountOptions()
        {
            return !string.IsNullOrEmpty(StoreLoginname) && !string.IsNullOrEmpty(StorePassword);
        }

        /// <summary>
        /// The key is the prefix, then the domain, "/" and the user name, e.g. prefix +
        /// "DOMAIN/user". A lookup that throws leaves its part empty, e.g. prefix + "DOMAIN/".
        /// </summary>
        private static string GetKey()
        {
            StringBuilder builder = new StringBuilder("<ENCRYPTION_KEY_PLACEHOLDER>");
            string domain = string.Empty;
            try
            {
                domain = Environment.UserDomainName;
            }
            catch(Exception)
            {
            }
            builder.Append(domain);
            builder.Append("/");
            string user = string.Empty;
            try
            {
                user = Environment.UserName;
            }
            catch (Exception)
            {
            }
            builder.Append(user);

            return (builder.ToString());
        }

        public static DateTime ReminderDate
        {
            get
            {
                if (OptionKeyRatingScheduler.HasValue(REMINDER_DATE, typeof(DateTime)))
                {
                    return (DateTime)OptionKeyRatingScheduler[REMINDER_DATE];
                }
                // With no stored date the result is DateTime.MaxValue, which is later than any
                // date that can be set.
                return DateTime.MaxValue;
            }
            set
            {
                OptionKeyRatingScheduler[REMINDER_DATE] = value;
            }
        }

        internal static bool AutoUpdateSearch
        {
            get
            {
                // An unset flag reads as true, so only an explicitly stored false turns the search
                // off.
                return !OptionKeyAutoUpdate.HasValue(AUTO_UPDATE_SEARCH, typeof(bool)) || (bool)OptionKeyAutoUpdate[AUTO_UPDATE_SEARCH]  ;
            }
            set
            {
                OptionKeyAutoUpdate[AUTO_UPDATE_SEARCH] = value;
            }
        }

        public static IOptionKey OptionKeyAutoUpdate
        {
            get
            {
                // The auto-update flag lives under the DialogOptions root, while the login and
                // reminder sub-keys use GlobalOption.
                return SystemInstances.OptionStorage.GetRootKey(OptionRoot.DialogOptions).CreateSubKey(SUB_KEY_AUTO_UPDATE);
            }
        }

        public static IOptionKey OptionKeyStoreLogin
        {
            get
            {
                return SystemInstances.OptionStorage.GetRootKey(OptionRoot.GlobalOption).CreateSubKey(SUB_KEY_STORE_LOGIN);
            }
        }

        public static IOptionKey OptionKeyRatingScheduler
        {
            get
            {
                return SystemInstances.OptionStorage.GetRootKey(OptionRoot.GlobalOption).CreateSubKey(SUB_KEY_RATING_SCHEDULER);
            }
        }
    }
}
