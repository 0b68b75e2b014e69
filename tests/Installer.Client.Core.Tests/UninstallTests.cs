/*
 * Exercises uninstall checks and removal on the sample catalogue. The pre-check is tried on a
 * free, an unknown, a depended-on and a running installation. Removal is expected to clear files,
 * the shortcut, the registry entries and the record. A last test expects a side-by-side
 * installation of the same product to become the default once the default one is removed.
 */
using Installer.Client.Core.Api;

namespace Installer.Client.Core.Tests;

public class UninstallTests : ServerTest
{
    [Fact]
    public async Task PreCheckNamesWhatStandsInTheWay()
    {
        var runtime = await TestEnvironment.Install(Sample.Runtime, Sample.Runtime100, Sample.Stable);
        Assert.Equal(CheckResultCode.ItsAllFine, (await Uninstall.PreCheck(runtime.InstallationId)).Code);
        Assert.Equal(CheckResultCode.Failed, (await Uninstall.PreCheck(Guid.NewGuid())).Code);

        var app = await TestEnvironment.Install(Sample.App, Sample.App100, Sample.Stable);
        Assert.Equal(new[] { Sample.Runtime }, app.Dependencies);
        // Once the app, which lists the runtime as a dependency, is installed, the runtime can no
        // longer be removed freely.
        Assert.Equal(CheckResultCode.IsDependency, (await Uninstall.PreCheck(runtime.InstallationId)).Code);
        Assert.Equal(CheckResultCode.ItsAllFine, (await Uninstall.PreCheck(app.InstallationId)).Code);

        using var process = TestEnvironment.RunFrom(app.Location);
        var running = await Uninstall.PreCheck(app.InstallationId);
        // Killed before the assertions, so the 60-second sleeper does not outlive a failing check.
        process.Kill();
        Assert.Equal(CheckResultCode.RunningProcesses, running.Code);
        Assert.Equal(new[] { process.Id }, running.Processes);
    }

    [Fact]
    public async Task RemoveInstallRemovesTheFilesEntriesAndRecord()
    {
        var inst = await TestEnvironment.Install(Sample.App, Sample.App100, Sample.Stable);
        var shortcut = inst.Options.Shortcuts.Single();

        Assert.True(Uninstall.RemoveInstall(inst.InstallationId));

        // The parent of the install folder is expected to be gone as well.
        Assert.False(Directory.Exists(Path.GetDirectoryName(inst.Location)));
        Assert.False(Directory.Exists(shortcut.Path));
        Assert.Null(TestEnvironment.RegistryValue(@"SOFTWARE\Classes\.sample", ""));
        Assert.Null(TestEnvironment.RegistryValue(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + inst.InstallationId.ToString("B"), "DisplayName"));
        Assert.Empty(Config.GetInstallations());
        // Removing an id that no longer has a record returns false.
        Assert.False(Uninstall.RemoveInstall(inst.InstallationId));
    }

    [Fact]
    public async Task RemoveInstallLeavesTheSideBySideInstallationAsDefault()
    {
        var stable = await TestEnvironment.Install(Sample.App, Sample.App100, Sample.Stable);
        var beta = await TestEnvironment.Install(Sample.App, Sample.App110, Sample.Beta, false);

        Assert.True(Uninstall.RemoveInstall(stable.InstallationId));

        Assert.Equal(beta.InstallationId, Config.GetDefault(Sample.App)?.InstallationId);
        TestEnvironment.AssertSameFiles("sample-app-1.1.0", beta.Location);
    }
}
