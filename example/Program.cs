using System;
using MovieMakerComponent;

namespace Movie_Maker
{
    /// <summary>
    /// Does the host program's part: given an app folder (holding settings\options.ini and
    /// tmpData), a font name and a hud TGA, it records the app folder and runs the pk3 jobs.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine("usage: Example.exe <app folder> <font name> <hud tga>");
                return;
            }
            ConfigManagement c = new ConfigManagement(args[0]);
            c.FirstStart();

            new Q3FontToTGA(args[1], args[0]);
            new Q3FontToPk3(args[1], args[0]);
            new TgaToPk3(args[2], args[0]);
        }
    }
}
