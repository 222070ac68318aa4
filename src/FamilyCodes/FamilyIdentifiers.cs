/*
 * Declares compile-time constants for family identification: two integer indexes, a four-character
 * code with a delimiter, readable family names, and SMBIOS family codes. No logic lives here; any
 * matching happens in code that reads these values.
 */
namespace FamilyCodes
{
    /// <summary>
    /// It has no access modifier, so the class is internal and its constants are visible only
    /// inside its assembly.
    /// </summary>
    class FamilyIdentifiers
    {
        #region Constants

        public const int FAMILY_NAME_INDEX = 26;
        public const int PRODUCT_NAME_INDEX = 2;
        
        /// <summary>
        /// Most SMBIOS codes below are this code joined to a suffix by DELIMETER. For example,
        /// "103C" + "_" + "5336AN" gives HP_SMBIOS_FAMILY_BUSINESS_NB.
        /// </summary>
        public const string HP_FAMILY_CODE = "103C";
        public const string DELIMETER = "_";
        /// <summary>
        /// There are twelve readable names from here down. Several SMBIOS codes, such as the gaming
        /// and premium variants, have no name constant of their own.
        /// </summary>
        public const string HP_FAMILY_UNKNOWN = "Unknown";
        public const string HP_FAMILY_BUSINESS_NB = "Business Notebook";
        public const string HP_FAMILY_CONSUMER_NB = "Consumer Notebook";
        public const string HP_FAMILY_BUSINESS_PC = "Business PC";
        public const string HP_FAMILY_CONSUMER_PC = "Consumer PC";
        public const string HP_FAMILY_WORKSTATION = "Workstation";
        public const string HP_FAMILY_RPOS = "RPOS";
        public const string HP_FAMILY_MOBILITY = "Mobility";
        public const string HP_FAMILY_THINCLIENT = "Thinclient";
        public const string HP_FAMILY_TABLET = "Tablet";
        public const string HP_FAMILY_MOBILE_THINCLIENT = "Mobile Thinclient";
        public const string HP_FAMILY_PANGU = "Pangu";

        public const string HP_SMBIOS_FAMILY_BUSINESS_NB = "103C_5336AN";
        public const string HP_SMBIOS_FAMILY_CONSUMER_NB = "103C_5335KV";
        public const string HP_SMBIOS_FAMILY_CONSUMER_GAMING_NB = "103C_5335M7";
        public const string HP_SMBIOS_FAMILY_CONSUMER_PREMIUM_NB = "103C_5335M8";
        public const string HP_SMBIOS_FAMILY_PREMIUM_CNB = "103C_53357S";
        public const string HP_SMBIOS_FAMILY_BUSINESS_PC = "103C_53307F";
        public const string HP_SMBIOS_FAMILY_CONSUMER_PC = "103C_53316J";
        public const string HP_SMBIOS_FAMILY_CONSUMER_PC_1C17 = "103C_53311M";
        public const string HP_SMBIOS_FAMILY_CONSUMER_GAMING_PC = "103C_5331M5";
        public const string HP_SMBIOS_FAMILY_WORKSTATION = "103C_53335X";
        public const string HP_SMBIOS_FAMILY_CONSUMER_GS = "103C_53342T";
        public const string HP_SMBIOS_FAMILY_RPOS = "103C_5330US";
        public const string HP_SMBIOS_FAMILY_MOBILITY = "103C_53354T";
        public const string HP_SMBIOS_FAMILY_THINCLIENT = "103C_53302C";
        public const string HP_SMBIOS_FAMILY_MOBILE_THINCLIENT = "103C_53362C";
        public const string HP_SMBIOS_FAMILY_TABLET = "103C_53374T";
        public const string HP_SMBIOS_FAMILY_ELITEPAD = "103C_5337EZ";
        public const string HP_SMBIOS_FAMILY_CONSUMER_CHROMEBOOK = "103C_5335M6";
        public const string HP_SMBIOS_FAMILY_MOBILE_RPOS = "103C_5336US";
        /// <summary>
        /// This is the one code without the "103C_" prefix, so any check for that prefix would miss
        /// it.
        /// </summary>
        public const string HP_SMBIOS_FAMILY_PANGU = "S04";

        #endregion Constants
    }
}
