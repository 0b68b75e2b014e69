/*
 * Checks that repairing an installed sample app brings back a deleted file and a changed file from
 * the catalogue's copy, and leaves an unchanged file untouched. It also checks that a record whose
 * channel the server lacks makes the repair return false without leaving the configuration locked.
 */
using Installer.Client.Core.Api;
using Installer.Models;

namespace Installer.Client.Core.Tests;

public class RepairTests : ServerTest
{
    [Fact]
    public async Task ExecuteRestoresDeletedAndChangedFilesOnly()
    {
        var inst = await TestEnvironment.Install(Sample.App, Sample.App100, Sample.Stable);
        File.Delete(Path.Combine(inst.Location, "data", "settings.txt"));
        File.WriteAllText(Path.Combine(inst.Location, "app.txt"), "changed on disk");
        var untouched = Path.Combine(inst.Location, "readme.txt");
        // A date far from install time, so an unchanged timestamp shows that the repair did not
        // rewrite readme.txt.
        var stamp = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        File.SetLastWriteTimeUtc(untouched, stamp);

        Assert.True(await Repair.Execute(inst, new Progress<ProgressData>()));

        TestEnvironment.AssertSameFiles("sample-app-1.0.0", inst.Location);
        Assert.Equal(stamp, File.GetLastWriteTimeUtc(untouched));

        // A record on a channel the server does not know: the repair fails and releases the lock.
        Assert.True(Config.ChangeChannel(inst.InstallationId, Guid.NewGuid()));
        Assert.False(await Repair.Execute(Config.GetInstallation(inst.InstallationId)!, new Progress<ProgressData>()));
        Assert.False(Config.IsLocked());
    }
}
