/*
 * Packs the generated console font folder into a .pk3 archive, all from the constructor. It sets
 * the working folder to tmpData\console under the application path and the archive name to
 * "zzz_Movie_Maker_Console_" plus the given value, and CreatePk3 then passes that folder to
 * PackTheHudChars. The archiver executable comes from the "7zip" configuration setting, and errors
 * are shown in an InfoBox rather than propagated.
 */
using System;
using System.IO;

namespace MovieMakerComponent
{
    public class Q3FontToPk3
    {
        private string FontPath;
        private string AppPath;
        private string FileName;
        private ConfigManagement c;
        private string FinalPath;
        private InfoBox info = new InfoBox();

        public Q3FontToPk3(string value, string AppPath_)
        {
            FontPath = AppPath_+ @"\tmpData\console\";
            AppPath = AppPath_;
            FileName = "zzz_Movie_Maker_Console_" + value;

            c = new ConfigManagement(AppPath);

            Console.WriteLine("--------- Entering pk3 Creation -------------");

            Console.WriteLine("Pfad zum Tga: " + FontPath);
            Console.WriteLine("Apps Pfad: " + AppPath);
            CreatePk3();
        }

        private void CreatePk3()
        {
            Console.WriteLine("------------- Entering CreatePk3 -----------------------------");

            FinalPath = FontPath;
            Console.WriteLine("FINALPATH= " + FinalPath);

            PackTheHudChars(FinalPath);
        }

        /// <summary>
        /// Changes the process-wide current directory, so the relative archive name and the "fonts"
        /// folder resolve inside the console folder. Spaces become dashes and quotes are dropped
        /// because the name sits inside a quoted argument; "a -tzip" adds the folder to a
        /// zip-format archive.
        /// </summary>
        private void PackTheHudChars(string value)
        {
            try
            {
                Directory.SetCurrentDirectory(value);

                FileName = FileName.Replace(" ", "-");
                FileName = FileName.Replace("\"", "");
                System.Diagnostics.Process p = System.Diagnostics.Process.Start(c.getSetting("7zip"), " a -tzip \"" + FileName + ".pk3\" \"fonts\"");
                p.WaitForExit();
            }
            catch (Exception ex)
            {
                info.showError(ex.Message, "Error while compressing the Console File");
            }
        }

    }
}
