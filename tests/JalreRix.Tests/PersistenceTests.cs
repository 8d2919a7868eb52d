/*
 * xUnit tests for on-disk persistence. The constructor points AppConfig.AppName at a fresh random
 * name under ApplicationData, and Dispose deletes that folder. The tests check that
 * MultiCountDownManager countdowns outlive the manager that started them, and that
 * PersistentProperty keeps a value and drops a corrupt file. They also check that
 * PersistentDataHelper saves, loads and deletes strings.
 */
using JalreRix.Components.Utils;
using JalreRix.Data;
using Xunit;

namespace JalreRix.Tests;

// One class, so that its tests run one by one: they point AppConfig.AppName at a folder of their own.
public class PersistenceTests : IDisposable
{
    private readonly string appFolder;

    public PersistenceTests()
    {
        // A new GUID on each construction. xUnit builds one instance per test, so every test gets
        // its own empty folder.
        AppConfig.AppName = "JalreRixTests-" + Guid.NewGuid().ToString("N");
        appFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppConfig.AppName);
    }

    public void Dispose()
    {
        if (Directory.Exists(appFolder))
        {
            Directory.Delete(appFolder, true);
        }
    }

    [Fact]
    public void CountdownIsRestoredByANewManagerUntilStopped()
    {
        var first = new MultiCountDownManager();
        first.Start(AppConfig.remainingTimeKey, 120);

        var restored = new MultiCountDownManager();
        // The second manager reads the countdown that the first one saved. The range 115 to 120
        // allows up to 5 seconds to pass between Start and this read.
        Assert.InRange(restored.GetRemainingSeconds(AppConfig.remainingTimeKey), 115, 120);

        restored.Stop(AppConfig.remainingTimeKey);
        // -1 is what GetRemainingSeconds gives for a key with nothing saved, so after Stop a fresh
        // manager finds no countdown.
        Assert.Equal(-1, new MultiCountDownManager().GetRemainingSeconds(AppConfig.remainingTimeKey));
        first.Stop(AppConfig.remainingTimeKey);

        // a timers file cut off in the middle of an entry restores nothing
        File.WriteAllBytes(Path.Combine(appFolder, "timers.bin"), [1, 0, 0, 0, 9, 0]);
        Assert.Equal(-1, new MultiCountDownManager().GetRemainingSeconds(AppConfig.remainingTimeKey));
    }

    [Fact]
    public void RunningCountdownIsKeptUnlessOverriddenAndExpiredOneIsNotRestored()
    {
        var manager = new MultiCountDownManager();
        manager.Start(AppConfig.randomCountdownKey, 100);
        // A second Start on a running key without overrideTimer leaves the 100-second countdown in
        // place, so the remaining time is 95 to 100 rather than 5.
        manager.Start(AppConfig.randomCountdownKey, 5);
        Assert.InRange(manager.GetRemainingSeconds(AppConfig.randomCountdownKey), 95, 100);

        // With overrideTimer the new 5 seconds replace the running countdown.
        manager.Start(AppConfig.randomCountdownKey, 5, overrideTimer: true);
        Assert.InRange(manager.GetRemainingSeconds(AppConfig.randomCountdownKey), 0, 5);

        // A negative duration reads as 0 in this manager, and a new manager gets -1 for it, so an
        // expired countdown is not restored.
        manager.Start("expired", -5);
        Assert.Equal(0, manager.GetRemainingSeconds("expired"));
        Assert.Equal(-1, new MultiCountDownManager().GetRemainingSeconds("expired"));
        manager.Stop(AppConfig.randomCountdownKey);
    }

    [Fact]
    public void PersistentPropertyKeepsItsValueAndFallsBackOnACorruptFile()
    {
        // Setting Value writes it out: a second PersistentProperty with the same name reads 3
        // instead of its default 0.
        new PersistentProperty<int>("RandomIntervalIndex", 0).Value = 3;
        Assert.Equal(3, new PersistentProperty<int>("RandomIntervalIndex", 0).Value);

        // The file lives under Settings with its name passed through
        // EncryptionHelper.EncryptFileName. Three junk bytes there make the next read return the
        // default and delete the file.
        string file = Path.Combine(appFolder, "Settings", EncryptionHelper.EncryptFileName("RandomIntervalIndex.file"));
        File.WriteAllBytes(file, [1, 2, 3]);
        Assert.Equal(0, new PersistentProperty<int>("RandomIntervalIndex", 0).Value);
        Assert.False(File.Exists(file));
    }

    [Fact]
    public void PersistentDataSavesLoadsAndDeletes()
    {
        // LoadData returns the supplied fallback when nothing was saved under the key.
        Assert.Equal("none", PersistentDataHelper.LoadData("AgreementAccepted", "none"));

        PersistentDataHelper.AgreementAccepted = "agree";
        PersistentDataHelper.IsSmartMode = "1";
        PersistentDataHelper.IsSmartMode = "0";
        // Assigning null leaves the last saved "0" in place, as the assertion two lines down
        // shows.
        PersistentDataHelper.IsSmartMode = null;
        Assert.Equal("agree", PersistentDataHelper.AgreementAccepted);
        Assert.Equal("0", PersistentDataHelper.IsSmartMode);

        // After DeleteData both properties read null.
        PersistentDataHelper.DeleteData("AgreementAccepted");
        PersistentDataHelper.DeleteData("IsSmartMode");
        Assert.Null(PersistentDataHelper.AgreementAccepted);
        Assert.Null(PersistentDataHelper.IsSmartMode);
    }
}
