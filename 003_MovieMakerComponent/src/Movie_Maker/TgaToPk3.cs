/*
 * Packs a chosen TGA into a .pk3 archive as gfx\2d\hudchars.tga and places the archive next to the
 * source file, all driven from the constructor. CreatePk3 splits the source path into a directory
 * and a base name, and CreateDir moves the TGA into the tmpData\hud staging tree. PackTheHudChars
 * then runs the archiver configured under "7zip" over the gfx folder and moves the archive out,
 * and CleanUp deletes the staged copy. The source TGA is moved, not copied, so after a successful
 * run it is no longer at its original path.
 */
using System;
using System.IO;
using System.Diagnostics;
using MovieMakerComponent;
using System.Windows.Forms;

namespace Movie_Maker
{
    public class TgaToPk3
    {
        private string FontPath;
        private string AppPath;
        private string FileName;
        private ConfigManagement c;
        private string FinalPath;
        private InfoBox info = new InfoBox();


        private Debug d = new Debug();
        
        public TgaToPk3(string value, string AppPath_)
        {
            FontPath = value;
            AppPath = AppPath_;
            
            c = new ConfigManagement(AppPath);

            d.Write2Console("--------- Entering pk3 Creation -------------");

            d.Write2Console("Pfad zum Tga: " + FontPath);
            d.Write2Console("Apps Pfad: " + AppPath);
            CreatePk3();
        }

        private void CreatePk3()
        {
            d.Write2Console("------------- Entering CreatePk3 -----------------------------");

            // For example, "D:\fonts\My Font.tga" gives FileName "My Font.tga" and FinalPath
            // "D:\fonts\", then "My Font", which PackTheHudChars turns into the archive
            // "zzz_My-Font.pk3".
            FileName = Path.GetFileName(FontPath);
            d.Write2Console("Setting Filename To " + FileName);
            // FinalPath is the source directory with a trailing separator.
            FinalPath = FontPath.Substring(0, FontPath.Length - FileName.Length);
            d.Write2Console("FINALPATH= " + FinalPath);
            FileName = FileName.Replace(".tga", "");
            d.Write2Console("Setting FileName To " + FileName);

            CreateDir(AppPath);
        }

        /// <summary>
        /// value is the application path. An existing staged hudchars.tga triggers a yes/no prompt,
        /// and answering no stops here with the source file untouched. The moves here are outside
        /// any try, so a failed move propagates out of the constructor.
        /// </summary>
        private void CreateDir(string value)
        {
            d.Write2Console("---------------- Entering CreateDirectories--------------------------");

            if (File.Exists(value + @"\tmpData\hud\gfx\2d\hudchars.tga") == true)
            {
                d.Write2Console("Found hudchars");

                DialogResult result = info.showYesNoWarning("A File already exists. I can continue and overwrite the file. \nShall i overwrite it?", "File found");
                if (result == DialogResult.Yes)
                {
                    File.Delete(value + @"\tmpData\hud\gfx\2d\hudchars.tga");
                    File.Move(FontPath, value + @"\tmpData\hud\gfx\2d\hudchars.tga");
                    PackTheHudChars(value + @"\tmpData\hud\");
                    CleanUp(value + @"\tmpData\hud\");
                }
            }
            else
            {
                File.Move(FontPath, value + @"\tmpData\hud\gfx\2d\hudchars.tga");
                PackTheHudChars(value + @"\tmpData\hud\");
                CleanUp(value + @"\tmpData\hud\");
            }
        }

        /// <summary>
        /// Builds the archive in the hud folder, which becomes the current directory, then moves it
        /// to FinalPath. An older archive of the same name is deleted first because File.Move will
        /// not overwrite.
        /// </summary>
        private void PackTheHudChars(string value)
        {
            try
            {
                Directory.SetCurrentDirectory(value);

                FileName = FileName.Replace(" ", "-");
                Process p = Process.Start(c.getSetting("7zip"), " a -tzip \"zzz_" + FileName + ".pk3\" \"gfx\"");
                p.WaitForExit();
                if (File.Exists(FinalPath + "zzz_" + FileName + ".pk3") == true )
                {
                    File.Delete(FinalPath + "zzz_" + FileName + ".pk3");
                }
                File.Move("zzz_" + FileName + ".pk3", FinalPath + "zzz_" + FileName + ".pk3");
            }
            catch (Exception ex)
            {
                // The TGA goes back where it came from, so that CleanUp does not delete it.
                File.Move(value + @"gfx\2d\hudchars.tga", FontPath);
                info.showError(ex.Message, "Error while compressing the File");
            }
        }

        /// <summary>
        /// Also runs after a failed pack; by then the catch above has already moved the TGA back,
        /// so there is nothing to delete.
        /// </summary>
        private void CleanUp(string value)
        {
            try
            {
                Directory.SetCurrentDirectory(value);
                File.Delete(value + @"gfx\2d\hudchars.tga");
            }
            catch (Exception ex)
            {
                info.showError(ex.Message, "Error while cleaning up");
            }
        }
    }
}
