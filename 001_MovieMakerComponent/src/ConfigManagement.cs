/*
 * Reads and writes string entries in an INI file under the settings folder of a given application
 * directory, through the Win32 private profile functions. Entries fall into three sections
 * ("Settings", "Options", "Main App"), each with a getter and setter pair. All reads share one
 * buffer, so each getter overwrites the previous result.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace MovieMakerComponent
{
    public class ConfigManagement
    {

        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        private static extern int WriteProfile(string section, string key, string value, string fileName);

        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int ReadProfile(string section, string key, string defaultValue,
                                   StringBuilder result, int size, string fileName);
        private string AppPath;
        private string CfgPath;

        private StringBuilder sb;

        public ConfigManagement(string AppPath_)  
        {
            AppPath = AppPath_;
            // For example, an AppPath of C:\App gives C:\App\settings\options.ini.
            CfgPath = AppPath_ + "\\settings\\options.ini";
            // The capacity is passed as the read size, so longer values come back truncated.
            sb = new StringBuilder(4096);
        }

        public void FirstStart()
        {
            // Stores the application directory as SoftDir under "Main App".
            WriteProfile("Main App", "SoftDir", AppPath, CfgPath);
        }

        public String getSetting(String key)
        {
            // A missing key returns "Not Found" here, while the other getters fall back to
            // "Standard".
            ReadProfile("Settings", key, "Not Found", sb, sb.Capacity, CfgPath);
            return sb.ToString();
        }

        public String getOption(String key)
        {
            ReadProfile("Options", key, "Standard", sb, sb.Capacity, CfgPath);
            return sb.ToString();
        }

        public String getValue(String key)
        {
            ReadProfile("Main App", key, "Standard", sb, sb.Capacity, CfgPath);
            return sb.ToString();
        }

        public void setSetting(String key, String value)
        {
            WriteProfile("Settings", key, value, CfgPath);
        }

        public void setOption(String key, String value)
        {
            WriteProfile("Options", key, value, CfgPath);
        }

        public void setValue(String key, String value)
        {
            WriteProfile("Main App", key, value, CfgPath);
        }
    }
}
