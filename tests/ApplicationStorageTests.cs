using System;
using System.IO;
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

        // A key written in other letters updates the entry that lookups find.
        read.SetValue("INTERNAL", "ApoOpMode:UAPO3-3D/UAPO3-Internal Stereo");
        Assert.Equal("ApoOpMode:UAPO3-3D/UAPO3-Internal Stereo", read.GetValue("Internal", null));
    }

    class NotSerializable { }

    [Fact]
    public void FailedSaveKeepsTheFileAndAMalformedFileDoesNotBlockTheNextSave()
    {
        var storage = new ApplicationStorage();
        var settings = storage.GetSettings();
        settings.SetValue("Internal", "ApoOpMode:UAPO3-Surround/UAPO3-Internal Stereo");
        storage.SaveSettings(settings);

        // A value of a type the serializer does not know fails the save and leaves the file as it was.
        settings.SetValue("Unknown", new NotSerializable());
        Assert.ThrowsAny<Exception>(() => storage.SaveSettings(settings));
        Assert.Equal("ApoOpMode:UAPO3-Surround/UAPO3-Internal Stereo", storage.GetSettings().GetValue("Internal", null));

        // A file that does not parse reads as null and is closed, so it can be saved over.
        File.WriteAllText(FenvaZaTests.SettingsFile, "<Settings>");
        Assert.Null(storage.GetSettings());
        storage.SaveSettings(new ApplicationStorage.Settings());
        Assert.NotNull(storage.GetSettings());
    }
}
