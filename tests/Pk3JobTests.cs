/*
 * Runs the pk3 jobs and the font-to-TGA job against throwaway app folders and checks what they
 * leave on disk: the archive entries, the moved or restored source TGA and the generated fonts
 * folder. A timer-driven helper closes any dialog a job raises and reports its caption, so failure
 * paths can be checked without anyone clicking. The static constructor puts the stubs folder first
 * on PATH before any test runs, so tool names in the settings resolve there.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using Movie_Maker;
using MovieMakerComponent;
using Xunit;

/// <summary>
/// Each job runs on its own app folder laid out as the host program lays it, with the shipped
/// settings file; 7z and the q3font stand-in are found on PATH. The jobs change the current
/// directory, so they stay in this one class and do not run at once. Their error dialogs need a
/// display (xvfb-run).
/// </summary>
public class Pk3JobTests
{
    /// <summary>
    /// Climbs four levels from the test binary folder to the folder that holds stubs and
    /// settings/options.ini.
    /// </summary>
    private static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));

    static Pk3JobTests()
    {
        Environment.SetEnvironmentVariable("PATH", Path.Combine(Root, "stubs") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
    }

    private static string NewAppFolder()
    {
        string app = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(Path.Combine(app, "settings"));
        Directory.CreateDirectory(Path.Combine(app, "tmpData", "hud", "gfx", "2d"));
        // Under Mono, c:\Windows\Fonts is read relative to the current directory.
        string fonts = Path.Combine(app, "tmpData", "console", "c:", "Windows", "Fonts");
        Directory.CreateDirectory(fonts);
        File.WriteAllBytes(Path.Combine(fonts, "Test Font.ttf"), new byte[] { 0, 1, 0, 0 });
        // The shipped options.ini supplies the 7zip and q3font entries that some tests later
        // override.
        File.Copy(Path.Combine(Root, "settings", "options.ini"), Path.Combine(app, "settings", "options.ini"));
        return app;
    }

    private static string[] EntriesOf(string pk3)
    {
        using (ZipArchive zip = ZipFile.OpenRead(pk3))
        {
            // Names are converted to forward slashes and sorted, so comparisons hold whatever
            // separator or order the archiver used.
            return zip.Entries.Select(e => e.FullName.Replace('\\', '/')).OrderBy(n => n).ToArray();
        }
    }

    /// <summary>
    /// Runs a job, closes the dialogs it shows and returns the caption of the last, or null.
    /// </summary>
    private static string DialogShownBy(Action job)
    {
        string caption = null;
        // A WinForms timer ticks through the message loop that a modal MessageBox runs on this
        // thread, so it fires while the job is blocked in the dialog.
        using (Timer timer = new Timer { Interval = 200 })
        {
            timer.Tick += (s, e) =>
            {
                // Copying to a list first keeps the collection unchanged while forms are closed.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    caption = f.Text;
                    f.Close();
                }
            };
            timer.Start();
            job();
        }
        return caption;
    }

    [Fact]
    public void TgaToPk3PacksTheTgaAsHudcharsBesideTheSource()
    {
        string app = NewAppFolder();
        string source = Path.Combine(app, "saved", "Arial_MovieMaker.tga");
        Directory.CreateDirectory(Path.GetDirectoryName(source));
        // These exact bytes are compared after unpacking, so any change the job makes to them
        // fails the test.
        byte[] bytes = { 0, 0, 2, 0, 0, 0, 0, 0, 0, 0, 0, 0, 1, 0, 1, 0, 32, 0, 255, 255, 255, 255 };
        File.WriteAllBytes(source, bytes);

        new TgaToPk3(source, app);

        // The archive takes the source name with a zzz_ prefix and lands in the source's folder.
        string pk3 = Path.Combine(app, "saved", "zzz_Arial_MovieMaker.pk3");
        using (ZipArchive zip = ZipFile.OpenRead(pk3))
        using (MemoryStream packed = new MemoryStream())
        {
            zip.Entries.Single(e => e.FullName.Replace('\\', '/') == "gfx/2d/hudchars.tga").Open().CopyTo(packed);
            Assert.Equal(bytes, packed.ToArray());
        }
        // On success the source file and the staging copy under tmpData/hud are both gone.
        Assert.False(File.Exists(source));
        Assert.False(File.Exists(Path.Combine(app, "tmpData", "hud", "gfx", "2d", "hudchars.tga")));
    }

    [Fact]
    public void TgaToPk3GivesTheTgaBackWhenPackingFails()
    {
        string app = NewAppFolder();
        // Pointing 7zip at a missing program makes the compress step fail.
        new ConfigManagement(app).setSetting("7zip", "no-such-archiver");
        string source = Path.Combine(app, "saved", "hud.tga");
        Directory.CreateDirectory(Path.GetDirectoryName(source));
        File.WriteAllText(source, "tga");

        Assert.Equal("Error while compressing the File", DialogShownBy(() => new TgaToPk3(source, app)));

        // After the failure the TGA is back in place unchanged.
        Assert.Equal("tga", File.ReadAllText(source));
        Assert.False(File.Exists(Path.Combine(app, "tmpData", "hud", "gfx", "2d", "hudchars.tga")));
    }

    [Fact]
    public void Q3FontToTgaLeavesTheFontsFolderAndNoCopy()
    {
        string app = NewAppFolder();
        string console = Path.Combine(app, "tmpData", "console");

        new Q3FontToTGA("Test Font", app);

        Assert.NotEmpty(Directory.GetFiles(Path.Combine(console, "fonts")));
        Assert.False(File.Exists(Path.Combine(console, "courbd.ttf")));
    }

    [Fact]
    public void Q3FontToTgaRunsAgainAfterTheToolFailedToStart()
    {
        string app = NewAppFolder();
        string console = Path.Combine(app, "tmpData", "console");
        ConfigManagement c = new ConfigManagement(app);
        // The first run fails to start the tool; the rerun with a real name must show no dialog.
        c.setSetting("q3font", "no-such-q3font");

        Assert.Equal("Error at creating the Console Font", DialogShownBy(() => new Q3FontToTGA("Test Font", app)));
        c.setSetting("q3font", "q3font");
        Assert.Null(DialogShownBy(() => new Q3FontToTGA("Test Font", app)));

        Assert.NotEmpty(Directory.GetFiles(Path.Combine(console, "fonts")));
    }

    [Fact]
    public void Q3FontToPk3PacksTheFontsFolderUnderADashedName()
    {
        string app = NewAppFolder();
        string console = Path.Combine(app, "tmpData", "console");
        Directory.CreateDirectory(Path.Combine(console, "fonts"));
        File.WriteAllText(Path.Combine(console, "fonts", "fontImage_30.dat"), "dat");
        File.WriteAllText(Path.Combine(console, "fonts", "fontImage_0_30.tga"), "tga");

        new Q3FontToPk3("Test Font", app);

        // The space in the font name becomes a dash, and directory entries are filtered out.
        Assert.Equal(new[] { "fonts/fontImage_0_30.tga", "fonts/fontImage_30.dat" },
            EntriesOf(Path.Combine(console, "zzz_Movie_Maker_Console_Test-Font.pk3")).Where(n => !n.EndsWith("/")));
    }
}
