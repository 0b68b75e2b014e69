/*
 * Exercises the update path against the sample catalogue. It checks which installations are
 * offered 1.1.0 and the download size between versions. It checks the pre-update verdicts for a
 * ready, an unknown, a running and a blocked target, where another installation on the same
 * channel already holds that target. The last test expects failed updates to leave no lock, and a
 * good one to bring the files, the record, the uninstall DisplayVersion and the server log to
 * 1.1.0.
 */
using Installer.Client.Core.Api;
using Installer.Models;
using Installer.Models.Responses;

namespace Installer.Client.Core.Tests;

public class UpdateTests : ServerTest
{
    [Fact]
    public async Task CheckUpdateOffersTheNewVersionOnlyToTheOldOne()
    {
        var old = await TestEnvironment.Install(Sample.App, Sample.App100, Sample.Stable);
        // Installed on beta without becoming the default; it already holds 1.1.0.
        var current = await TestEnvironment.Install(Sample.App, Sample.App110, Sample.Beta, false);

        // The 1.0.0 record is offered 1.1.0, the 1.1.0 record gets a response with NewVersion
        // false, and an unknown id gets null.
        var update = (await Update.CheckUpdate(old.InstallationId))!;
        Assert.Equal((true, Sample.App110), (update.NewVersion, update.AvailableVersion));
        Assert.False((await Update.CheckUpdate(current.InstallationId))!.NewVersion);
        Assert.Null(await Update.CheckUpdate(Guid.NewGuid()));
    }

    [Fact]
    public async Task GetUpdateSizeSumsTheBytesToDownload()
    {
        // 1.1.0 adds new.txt (15 bytes) and changes app.txt (17 bytes); old.txt is removed.
        Assert.Equal(32, await Update.GetUpdateSize(Sample.App100, Sample.App110));
        // An unknown target version yields -1 rather than a size.
        Assert.Equal(-1, await Update.GetUpdateSize(Sample.App100, Guid.NewGuid()));
    }

    [Fact]
    public async Task CheckPreUpdateNamesWhatStandsInTheWay()
    {
        var inst = await TestEnvironment.Install(Sample.App, Sample.App100, Sample.Stable);
        var update = (await Update.CheckUpdate(inst.InstallationId))!;
        Assert.Equal(CheckResultCode.ItsAllFine, (await Update.CheckPreUpdate(inst.InstallationId, update)).Code);
        // A response naming a version the server lacks makes the check fail.
        Assert.Equal(CheckResultCode.Failed, (await Update.CheckPreUpdate(inst.InstallationId, new GetUpdateResponse { AvailableVersion = Guid.NewGuid() })).Code);

        using (var process = TestEnvironment.RunFrom(inst.Location))
        {
            var running = await Update.CheckPreUpdate(inst.InstallationId, update);
            // Killed before asserting, so no sleeper is left behind after a failed check.
            process.Kill();
            Assert.Equal(CheckResultCode.RunningProcesses, running.Code);
            Assert.Equal(new[] { process.Id }, running.Processes);
        }

        // A second installation on the same channel that already has the target version.
        var other = await TestEnvironment.Install(Sample.App, Sample.App110, Sample.Beta, false);
        // Moving it onto stable puts two stable installations side by side, one already at the
        // target, and the check names that one.
        Assert.True(Config.ChangeChannel(other.InstallationId, Sample.Stable));
        var denied = await Update.CheckPreUpdate(inst.InstallationId, update);
        Assert.Equal((CheckResultCode.Denied, other.InstallationId), (denied.Code, denied.InstallationId));
    }

    [Fact]
    public async Task UpdateProductBringsTheFilesRecordAndEntryToTheNewVersion()
    {
        var inst = await TestEnvironment.Install(Sample.App, Sample.App100, Sample.Stable);

        // A target the server does not know, then a record on a channel it does not know: both
        // fail and release the lock.
        Assert.False(await Update.UpdateProduct(inst.InstallationId, Guid.NewGuid(), new Progress<ProgressData>()));
        // Each failure is checked to leave the configuration unlocked.
        Assert.False(Config.IsLocked());
        Assert.True(Config.ChangeChannel(inst.InstallationId, Guid.NewGuid()));
        Assert.False(await Update.UpdateProduct(inst.InstallationId, Sample.App110, new Progress<ProgressData>()));
        Assert.False(Config.IsLocked());
        // Back on stable, so the real update can find its channel.
        Assert.True(Config.ChangeChannel(inst.InstallationId, Sample.Stable));

        Assert.True(await Update.UpdateProduct(inst.InstallationId, Sample.App110, new Progress<ProgressData>()));

        TestEnvironment.AssertSameFiles("sample-app-1.1.0", inst.Location);
        var record = Config.GetInstallation(inst.InstallationId)!;
        Assert.Equal((Sample.App110, "1.1.0"), (record.VersionId, record.Version));
        Assert.Equal("1.1.0", TestEnvironment.RegistryValue(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + inst.InstallationId.ToString("B"), "DisplayVersion"));
        // The catalogue server's log shows that an update request for 1.1.0 was made.
        Assert.Contains(TestEnvironment.Server.Log, x => x.StartsWith("update") && x.Contains(Sample.App110.ToString()));
    }
}
