/*
 * Unit tests for CoreUtil's placeholder expansion and part-file resume, built from hand-made
 * responses and a temporary folder instead of the server.
 */
using Installer.Client.Core.Api;
using Installer.Models;
using Installer.Models.Responses;

namespace Installer.Client.Core.Tests;

public class CoreUtilTests
{
    private static readonly ProductResponse Product = new() { Name = "Sample App" };
    private static readonly ProductVersionResponse Version = new() { ProductVersionNumber = "2.4.1-beta.3" };
    private static readonly ChannelResponse Stable = new() { Name = "Stable" };
    private static readonly ChannelResponse Beta = new() { Name = "Beta", AppendNameToVersion = true };

    [Fact]
    public void ExpandReplacesTheProductVersionAndChannelNames()
    {
        // Unknown placeholders stay as written, and {channel} is empty for a channel that does not
        // append its name.
        const string text = "{prod_name}|{vers_number}|{vers_major}|{vers_short_number}|{channel}|{unknown}";

        // From 2.4.1-beta.3, vers_major becomes 2 and vers_short_number becomes 2.4.1, without the
        // -beta.3 suffix.
        Assert.Equal("Sample App|2.4.1-beta.3|2|2.4.1||{unknown}", CoreUtil.Expand(text, Product, Version, Stable));
        Assert.Equal("Sample App (Beta)", CoreUtil.Expand("{prod_name}{channel}", Product, Version, Beta));
        // A version number that is not numeric leaves the major and short forms empty, while the
        // full number passes through unchanged.
        Assert.Equal("nightly||", CoreUtil.Expand("{vers_number}|{vers_major}|{vers_short_number}", Product, new ProductVersionResponse { ProductVersionNumber = "nightly" }, Stable));
    }

    [Fact]
    public void ExpandWithAnInstallationAddsItsFolderAndEnvironmentVariables()
    {
        Environment.SetEnvironmentVariable("CORE_UTIL_TEST", "from-env");
        var inst = new Installation { Location = "/opt/sample" };

        Assert.Equal("/opt/sample/Sample App (Beta)/from-env", CoreUtil.Expand("{appdir}/{prod_name}{channel}/%CORE_UTIL_TEST%", inst, Product, Version, Beta));
        // Without an installation, {appdir} is left as written.
        Assert.Equal("{appdir}", CoreUtil.Expand("{appdir}", Product, Version, Stable));
    }

    [Fact]
    public void ResumeReplacesAFileWithItsPartFileOnly()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(folder, "app.bin"), "old");
        File.WriteAllText(Path.Combine(folder, "other.bin"), "kept");
        File.WriteAllText(Path.Combine(folder, "app.bin.part"), "new");

        // other.bin has no .part sibling, so this second call changes nothing.
        CoreUtil.Resume(folder, "app.bin");
        CoreUtil.Resume(folder, "other.bin");

        Assert.Equal("new", File.ReadAllText(Path.Combine(folder, "app.bin")));
        Assert.False(File.Exists(Path.Combine(folder, "app.bin.part")));
        Assert.Equal("kept", File.ReadAllText(Path.Combine(folder, "other.bin")));
    }
}
