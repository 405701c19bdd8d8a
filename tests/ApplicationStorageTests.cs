using FenvaZa;
using Xunit;

public class ApplicationStorageTests
{
    [Fact]
    public void SavedSettingsReadBackAndMissingKeyGivesDefault()
    {
        var storage = new ApplicationStorage();
        var settings = storage.GetSettings();
        settings.SetValue("Internal", "ApoOpMode:UAPO3-Surround/UAPO3-Internal Stereo");
        storage.SaveSettings(settings);

        var read = new ApplicationStorage().GetSettings();
        Assert.Equal("ApoOpMode:UAPO3-Surround/UAPO3-Internal Stereo", read.GetValue("internal", null));
        Assert.Equal("none", read.GetValue("NoSuchKey", "none"));
    }
}
