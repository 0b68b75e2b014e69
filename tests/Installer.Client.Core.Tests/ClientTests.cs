/*
 * Drives the update client's own lifecycle through Api.Client. At the start no client is
 * installed. EnsureStatus and Install put version 1.1.0 in place, Update brings a 1.0.0 install up
 * to 1.1.0, and Uninstall removes the folder. The tests compare each installed tree with the 1.1.0
 * sample folder and check that the config lock is free after a refusal or a failure.
 */
using Installer.Client.Core.Api;
using Installer.Models;

namespace Installer.Client.Core.Tests;

public class ClientTests : ServerTest
{
    /// <summary>
    /// Expected client folder, below the test environment's program files folder.
    /// </summary>
    private static string ClientFolder => Path.Combine(TestEnvironment.ProgramFiles, "Oblero Systems", "Update Client");

    [Fact]
    public async Task EnsureStatusInstallsTheNewestClient()
    {
        Assert.False(Api.Client.GetInstallStatus());

        // The call must succeed with an empty byte array and a progress sink that nothing reads,
        // and it must leave the newest client installed.
        Assert.True(await Api.Client.EnsureStatus(Array.Empty<byte>(), new Progress<ProgressData>()));

        Assert.True(Api.Client.GetInstallStatus());
        TestEnvironment.AssertSameFiles("update-client-1.1.0", ClientFolder);
    }

    [Fact]
    public async Task InstallInstallsTheClientThatTheQueriesThenDescribe()
    {
        Assert.Null(Api.Client.GetInstallation());
        Assert.Null(await Api.Client.GetCurrentVersion());

        Assert.True(await Api.Client.Install(new Progress<ProgressData>()));

        // The record names the client product and its 1.1.0 version, the newest one on its
        // channel.
        Assert.Equal((Sample.Client, Sample.Client110), (Api.Client.GetInstallation()!.ProductId, Api.Client.GetInstallation()!.VersionId));
        Assert.Equal(Path.Combine(ClientFolder, "update-client"), Api.Client.GetPath());
        Assert.Equal("Update Client", (await Api.Client.GetProduct())!.Name);
        Assert.Equal("1.1.0", (await Api.Client.GetCurrentVersion())!.ProductVersionNumber);
        Assert.Equal("1.1.0", (await Api.Client.GetLatestVersion())!.ProductVersionNumber);
        TestEnvironment.AssertSameFiles("update-client-1.1.0", ClientFolder);
    }

    [Fact]
    public async Task AnOlderClientHasAnUpdateThatUpdateApplies()
    {
        // With no client installed, Update returns false and leaves the lock free.
        Assert.False(await Api.Client.Update(new Progress<ProgressData>()));
        Assert.False(Config.IsLocked());
        await TestEnvironment.Install(Sample.Client, Sample.Client100, Sample.Stable);
        Assert.True(await Api.Client.HasUpdate(false, false));

        Assert.True(await Api.Client.Update(new Progress<ProgressData>()));

        Assert.False(await Api.Client.HasUpdate(false, false));
        Assert.Equal("1.1.0", (await Api.Client.GetCurrentVersion())!.ProductVersionNumber);
        Assert.Equal("1.1.0", Api.Client.GetInstallation()!.Version);
        TestEnvironment.AssertSameFiles("update-client-1.1.0", ClientFolder);
    }

    [Fact]
    public async Task UninstallRemovesTheClient()
    {
        // Uninstalling with nothing installed reports false.
        Assert.False(await Api.Client.Uninstall());
        Assert.True(await Api.Client.Install(new Progress<ProgressData>()));

        Assert.True(await Api.Client.Uninstall());

        Assert.False(Api.Client.GetInstallStatus());
        Assert.False(Directory.Exists(ClientFolder));

        // A file where the client's folder goes: the install throws and releases the lock.
        Directory.CreateDirectory(Path.GetDirectoryName(ClientFolder)!);
        File.WriteAllText(ClientFolder, "");
        await Assert.ThrowsAsync<IOException>(() => Api.Client.Install(new Progress<ProgressData>()));
        Assert.False(Config.IsLocked());
    }
}
