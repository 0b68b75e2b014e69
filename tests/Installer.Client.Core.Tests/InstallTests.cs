/*
 * Tests Install.PreCheck and full installs against the sample catalogue. PreCheck's verdicts are
 * followed from an empty machine through installs of the runtime and the app. A full install is
 * checked for its files, its record in env.json, the product's default, the server's installation
 * log, the uninstall and file-association registry keys, and the shortcut. A side-by-side Beta
 * install is checked for its own folder.
 */
using Installer.Client.Core.Api;

namespace Installer.Client.Core.Tests;

public class InstallTests : ServerTest
{
    [Fact]
    public async Task PreCheckNamesWhatStandsInTheWay()
    {
        var app = (await Api.Api.GetProduct(Sample.App))!;
        var runtime = (await Api.Api.GetProduct(Sample.Runtime))!;
        Assert.Equal(CheckResultCode.ItsAllFine, Install.PreCheck(runtime, Sample.Runtime100, Sample.Stable).Code);
        // The app requires the runtime, so with nothing installed the check names the runtime as
        // missing.
        var missing = Install.PreCheck(app, Sample.App100, Sample.Stable);
        Assert.Equal(CheckResultCode.ProductsMissing, missing.Code);
        Assert.Equal(new[] { Sample.Runtime }, missing.RequiredProducts);

        var installed = await TestEnvironment.Install(Sample.Runtime, Sample.Runtime100, Sample.Stable);
        await TestEnvironment.Install(Sample.App, Sample.App100, Sample.Stable);

        var same = Install.PreCheck(runtime, Sample.Runtime100, Sample.Stable);
        Assert.Equal((CheckResultCode.CombinationInstalled, installed.InstallationId), (same.Code, same.InstallationId));
        // With the runtime installed on Stable, installing it on another channel is denied, while
        // the app may sit side by side on Beta.
        Assert.Equal(CheckResultCode.Denied, Install.PreCheck(runtime, Sample.Runtime100, Sample.Beta).Code);
        // A newer app version on the channel where the app is already installed is to be run as an
        // update.
        Assert.Equal(CheckResultCode.ExecuteAsUpdate, Install.PreCheck((await Api.Api.GetProduct(Sample.App))!, Sample.App110, Sample.Stable).Code);
        Assert.Equal(CheckResultCode.ItsAllFine, Install.PreCheck((await Api.Api.GetProduct(Sample.App))!, Sample.App100, Sample.Beta).Code);
    }

    [Fact]
    public async Task ExecuteInstallsTheFilesRecordAndEntries()
    {
        var inst = await TestEnvironment.Install(Sample.App, Sample.App100, Sample.Stable);

        Assert.Equal(Path.Combine(TestEnvironment.ProgramFiles, "Oblero Systems", "Sample App"), inst.Location);
        TestEnvironment.AssertSameFiles("sample-app-1.0.0", inst.Location);
        Assert.Contains(inst.InstallationId.ToString(), File.ReadAllText(Path.Combine(TestEnvironment.ProgramData, "Oblero Systems", "env.json")));
        Assert.Equal(inst.InstallationId, Config.GetDefault(Sample.App)!.InstallationId);
        Assert.Contains(TestEnvironment.Server.Log, x => x.StartsWith("installation") && x.Contains(Sample.App100.ToString()));

        var uninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + inst.InstallationId.ToString("B");
        Assert.Equal("1.0.0", TestEnvironment.RegistryValue(uninstallKey, "DisplayVersion"));
        Assert.Equal(inst.Location, TestEnvironment.RegistryValue(uninstallKey, "InstallLocation"));

        var progId = TestEnvironment.RegistryValue(@"SOFTWARE\Classes\.sample", "")!;
        // The .sample extension points at a ProgID whose open command runs app.txt from the
        // install folder, with the opened file as its argument.
        Assert.Equal($"\"{inst.Location}/app.txt\" \"%1\"", TestEnvironment.RegistryValue($@"SOFTWARE\Classes\{progId}\shell\open\command", ""));

        var shortcut = inst.Options.Shortcuts.Single();
        // The shortcut stub writes the target and the description as lines, so the .lnk file reads
        // back as text.
        Assert.Equal(new[] { Path.Combine(inst.Location, "app.txt"), "Sample App" }, File.ReadAllLines(Path.Combine(shortcut.Path!, shortcut.Name + ".lnk")));

        // A file where the install folder goes: the install throws and releases the lock.
        File.WriteAllText(Path.Combine(TestEnvironment.ProgramFiles, "Oblero Systems", "Sample Runtime"), "");
        await Assert.ThrowsAsync<IOException>(() => TestEnvironment.Install(Sample.Runtime, Sample.Runtime100, Sample.Stable));
        Assert.False(Config.IsLocked());
    }

    [Fact]
    public async Task ExecuteFetchesFileByFileWhenTheServerOffersNoArchive()
    {
        var inst = await TestEnvironment.Install(Sample.Runtime, Sample.Runtime100, Sample.Stable);

        TestEnvironment.AssertSameFiles("sample-runtime-1.0.0", inst.Location);
    }

    [Fact]
    public async Task ASideBySideChannelGetsAFolderOfItsOwn()
    {
        var stable = await TestEnvironment.Install(Sample.App, Sample.App100, Sample.Stable);
        var beta = await TestEnvironment.Install(Sample.App, Sample.App110, Sample.Beta, false);

        Assert.Equal(Path.Combine(TestEnvironment.ProgramFiles, "Oblero Systems", "Sample App (Beta)"), beta.Location);
        TestEnvironment.AssertSameFiles("sample-app-1.0.0", stable.Location);
        TestEnvironment.AssertSameFiles("sample-app-1.1.0", beta.Location);
        // The side-by-side install does not take the default away from the Stable one.
        Assert.Equal(stable.InstallationId, Config.GetDefault(Sample.App)!.InstallationId);
    }
}
