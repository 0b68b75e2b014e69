/*
 * Exercises Config, which keeps installation records in env.json below program data and guards
 * them with a lock file beside it. The tests cover lookup by id and by a path inside an
 * installation, and the two ways a damaged record file fails. They also cover rewriting a record's
 * channel and moving a product's default, which is mirrored into the registry. Finally, they check
 * that a lock written by another live process blocks reads and writes until that process ends.
 */
using Installer.Client.Core.Api;
using Installer.Models;
using System.Diagnostics;

namespace Installer.Client.Core.Tests;

public class ConfigTests : ServerTest
{
    [Fact]
    public async Task InstallationsAreFoundByIdAndByPath()
    {
        var inst = await TestEnvironment.Install(Sample.App, Sample.App100, Sample.Stable);

        Assert.Equal(inst.InstallationId, Config.GetInstallations().Single().InstallationId);
        Assert.Equal("Sample App", Config.GetInstallation(inst.InstallationId)!.Name);
        Assert.Null(Config.GetInstallation(Guid.NewGuid()));
        Assert.Equal(inst.InstallationId, Config.MatchInstallation(Path.Combine(inst.Location, "data", "settings.txt"), Sample.App)!.InstallationId);
        // A sibling folder whose name only starts with the location must not match.
        Assert.Null(Config.MatchInstallation(inst.Location + "2", Sample.App));
        Assert.Null(Config.MatchInstallation(inst.Location, Sample.Runtime));
        Directory.Delete(inst.Location, true);
        // Once the folder is gone, even the location itself no longer matches.
        Assert.Null(Config.MatchInstallation(inst.Location, Sample.App));
    }

    [Fact]
    public void ACorruptedRecordFileIsReportedNotReadAsEmpty()
    {
        var file = Path.Combine(TestEnvironment.ProgramData, "Oblero Systems", "env.json");
        // JSON null is valid JSON but yields no object, and Config reports this as corruption
        // instead of as an empty list.
        File.WriteAllText(file, "null");

        Assert.Equal("Configuration file is corrupted!", Assert.Throws<Exception>(() => Config.GetInstallations()).Message);
        Assert.False(Config.IsLocked());
        // Truncated JSON fails in the parser, and the caller gets a JsonException.
        File.WriteAllText(file, "{");
        Assert.ThrowsAny<System.Text.Json.JsonException>(() => Config.GetInstallations());
        Assert.False(Config.IsLocked());
    }

    [Fact]
    public async Task ChangeChannelRewritesTheRecord()
    {
        var inst = await TestEnvironment.Install(Sample.App, Sample.App100, Sample.Stable);

        Assert.True(Config.ChangeChannel(inst.InstallationId, Sample.Beta));
        Assert.False(Config.ChangeChannel(Guid.NewGuid(), Sample.Beta));
        Assert.False(Config.IsLocked());

        Assert.Contains(Sample.Beta.ToString(), File.ReadAllText(Path.Combine(TestEnvironment.ProgramData, "Oblero Systems", "env.json")));
        Assert.Equal(Sample.Beta, Config.GetInstallation(inst.InstallationId)!.ChannelId);
    }

    [Fact]
    public async Task MakeDefaultMovesTheProductsDefault()
    {
        var stable = await TestEnvironment.Install(Sample.App, Sample.App100, Sample.Stable);
        var beta = await TestEnvironment.Install(Sample.App, Sample.App110, Sample.Beta, false);
        Assert.True(Config.IsDefault(stable));
        Assert.False(Config.IsDefault(beta));

        Assert.True(Config.MakeDefault(beta));

        Assert.Equal(beta.InstallationId, Config.GetDefault(Sample.App)!.InstallationId);
        Assert.False(Config.IsDefault(stable));
        // The default is also written to the registry under a Defaults key, with the product id as
        // the value's name and the installation id as its data.
        Assert.Equal(beta.InstallationId.ToString(), TestEnvironment.RegistryValue(@"SOFTWARE\Oblero Systems\Defaults", Sample.App.ToString()));
        Assert.Null(Config.GetDefault(Sample.Runtime));
    }

    [Fact]
    public async Task TheLockKeepsOtherProcessesOut()
    {
        var inst = await TestEnvironment.Install(Sample.Runtime, Sample.Runtime100, Sample.Stable);
        var lockFile = Path.Combine(TestEnvironment.ProgramData, "Oblero Systems", "env.json.lock");
        Assert.False(Config.IsLocked());

        // A denied install releases its lock.
        Assert.False(await Install.Execute((await Api.Api.GetProduct(Sample.Runtime))!, (await Api.Api.GetVersion(Sample.Runtime100))!,
            (await Api.Api.GetChannel(Sample.Beta))!, new InstallationOptions(), false, new Progress<ProgressData>()));
        Assert.False(Config.IsLocked());

        // sleep acts as another process that holds the lock, because its id is written into the
        // lock file as the owner.
        using var running = Process.Start("sleep", "30");
        File.WriteAllText(lockFile, running.Id.ToString());
        // Unlock leaves in place a lock that names another process's id.
        Config.Unlock();
        Assert.True(Config.IsLocked());
        // While another process holds the lock, reads give null and ChangeChannel gives false.
        Assert.Null(Config.GetInstallation(inst.InstallationId));
        Assert.False(Config.ChangeChannel(inst.InstallationId, Sample.Beta));
        running.Kill();
        running.WaitForExit();

        // The lock of a process that has ended keeps nobody out.
        Assert.False(Config.IsLocked());
        Assert.Equal(inst.InstallationId, Config.GetInstallations().Single().InstallationId);
        Assert.False(File.Exists(lockFile));
    }
}
