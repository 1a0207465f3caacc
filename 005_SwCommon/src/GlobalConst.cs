/*
 * Shared constants: the release label, the per-user settings folder, switches for 3D processing,
 * BOM and cable column and attribute names, and a lookup from drawing year labels to version
 * strings.
 */
using System;
using System.Collections.Generic;

using SW.Common;


namespace SW.Common
{
    public class GlobalConst
    {
        //Version stuff
        public const string RELEASE_VERSION = "2025.SP02";

        /// <summary>
        /// The %AppData% token is stored unexpanded, so it must be passed through
        /// environment-variable expansion before it is used as a path.
        /// </summary>
        public const string USER_SETTINGS_DIR       = @"%AppData%\SOLIDWORKS\SOLIDWORKS PDM Integrations";
        public const string SWE_PRODUCT_UPGRADE_CODE = "{9720BC9E-A031-4B34-9159-20A679C99A9D}";

        public const string SPECIAL_SIGN    = "#@&";
        public const bool   PROCESS_3D_PARTS        = true;
        public const bool   PROCESS_3D_LOCATIONS    = true;
        public const bool   PROCESS_3D_PROJECT      = true;

        public const string PART = "Part";
        public const string CABLE = "Cable";
        public const string ITEMNUMBER = "ITEM NO";
        public const string QUANTITY = "QUANTITY";
        public const string MANUFATURERBOM = "Manufacturer Parts Bill of Materials";
        public const string CABLEBOM = "Cable Bill of Materials";
        public const string MODEL = "Model";
        public const string CABLELOCATIONFROM = "cab_loc_id_from";
        public const string CABLELENGTH = "cab_length";
        public const string LOCATIONID = "com_loc_id";

        /// <summary>
        /// Keys and values are both strings, so lookups must use the exact key text, such as
        /// "2018". This static table can be changed by any caller.
        /// </summary>
        public static Dictionary<string, string> DRAWING_VERSIONS = new Dictionary<string, string>
        {
            { "2000","23"},
            { "2004","25"},
            { "2007","27"},
            { "2010","29"},
            { "2013","31"},
            { "2018","33"}
        };
    }
}
