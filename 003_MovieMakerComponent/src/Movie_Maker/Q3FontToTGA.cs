/*
 * Turns an installed TrueType font into console font output, all inside the constructor. It copies
 * the font from the Windows Fonts folder into tmpData\console under the fixed name courbd.ttf,
 * then runs the tool named by the "q3font" setting on it with "-createex -size 30". The current
 * directory is switched to that folder first, so the copy, the tool and the delete all use
 * relative paths.
 */
using System;
using System.IO;
using System.Diagnostics;
using MovieMakerComponent;

namespace Movie_Maker
{
    public class Q3FontToTGA
    {
        private string FontName;
        private string AppPath;
        private ConfigManagement c;
        private InfoBox info = new InfoBox();

        public Q3FontToTGA(string value, string AppPath_)
        {
            try
            {
                Directory.SetCurrentDirectory(AppPath_ + @"\tmpData\console\");

                FontName = value;
                AppPath = AppPath_;

                c = new ConfigManagement(AppPath);

                Console.WriteLine("--------- Entering pk3 Creation -------------");

                Console.WriteLine("Pfad zum Tga: " + FontName);
                Console.WriteLine("Apps Pfad: " + AppPath);
                // The tool is always given courbd.ttf; the copy is deleted after the tool exits,
                // or when it can't be started.
                File.Copy(@"c:\Windows\Fonts\" + FontName + ".ttf", @"courbd.ttf");

                Process p = Process.Start(c.getSetting("q3font"), @" -createex -size 30 courbd.ttf");
                p.WaitForExit();
                File.Delete(@"courbd.ttf");
            }
            catch (Exception e)
            {
                // File.Copy does not overwrite, so a leftover courbd.ttf makes the copy fail;
                // deleting it here lets the next attempt succeed.
                File.Delete(@"courbd.ttf");
                info.showError(e.Message, "Error at creating the Console Font");
            }
        }



    }
}
