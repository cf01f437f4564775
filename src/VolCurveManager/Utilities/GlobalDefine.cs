/*
 * Defines process-wide constants and the path of the user settings file, which the static
 * constructor resolves once next to the entry executable.
 */
using System.IO;
using System.Reflection;

namespace VolCurveManager.Utilities
{
    static class GlobalDefine
    {
        public static decimal TCORE_PRICE => 10000000000;

        public static string USER_SETTING_PATH { get; private set; }

        public static int COLUMN_COUNT => 64;

        static GlobalDefine()
        {
           // Runs before the first use of any GlobalDefine member and joins the entry assembly's
           // folder with the settings file name.
           GlobalDefine.USER_SETTING_PATH = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\UserSetting.ini";
        }
    }
}
