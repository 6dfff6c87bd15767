/*
 * Checks ConfigManagement against a fresh temp app folder that holds only an empty settings
 * directory. FirstStart must store the folder as SoftDir, values set through one instance must be
 * read back by a second instance over the same folder, and absent keys must give fixed defaults.
 * Each test makes its own folder, so no test shares a settings file with another.
 */
using System.IO;
using MovieMakerComponent;
using Xunit;

public class ConfigManagementTests
{
    private static string NewAppFolder()
    {
        string app = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(Path.Combine(app, "settings"));
        return app;
    }

    [Fact]
    public void FirstStartRecordsTheAppFolderAsSoftDir()
    {
        string app = NewAppFolder();
        ConfigManagement c = new ConfigManagement(app);

        c.FirstStart();

        Assert.Equal(app, c.getValue("SoftDir"));
    }

    [Fact]
    public void EachSetterIsReadBackByItsGetterFromOneFile()
    {
        string app = NewAppFolder();
        ConfigManagement c = new ConfigManagement(app);

        // Setting 7zip twice checks that the later value replaces the earlier one.
        c.setSetting("7zip", "old");
        c.setSetting("7zip", "/usr/bin/7z");
        c.setOption("Language", "de");
        c.setValue("Version", "1.2");
        c.setSetting("q3font", "/usr/bin/q3font");

        ConfigManagement again = new ConfigManagement(app);
        Assert.Equal("/usr/bin/7z", again.getSetting("7zip"));
        Assert.Equal("/usr/bin/q3font", again.getSetting("q3font"));
        Assert.Equal("de", again.getOption("Language"));
        Assert.Equal("1.2", again.getValue("Version"));
        // All three setter kinds must write to a single file under settings.
        Assert.Single(Directory.GetFiles(Path.Combine(app, "settings")));
    }

    [Fact]
    public void MissingFileOrKeyGivesTheDefaults()
    {
        string app = NewAppFolder();
        ConfigManagement c = new ConfigManagement(app);

        Assert.Equal("Not Found", c.getSetting("7zip"));
        Assert.Equal("Standard", c.getOption("Language"));
        Assert.Equal("Standard", c.getValue("SoftDir"));

        // Once the file exists holding other keys, the keys never set must still give their
        // defaults.
        c.setSetting("q3font", "q3font");
        c.setOption("Other", "1");
        c.setValue("Other", "1");
        Assert.Equal("Not Found", c.getSetting("7zip"));
        Assert.Equal("Standard", c.getOption("Language"));
        Assert.Equal("Standard", c.getValue("SoftDir"));
    }
}
