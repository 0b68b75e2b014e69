/*
 * Checks that a known text key resolves to its text and that a warning reaches the installer log
 * with its level tag.
 */
using Installer.Client.Core.Api;

namespace Installer.Client.Core.Tests;

public class TextsAndLoggingTests
{
    [Fact]
    public void TextsGivesTheTextOfAKnownKey()
    {
        Assert.Equal("Preparing the download", Texts.Get("preparing_download"));
    }

    [Fact]
    public void LoggingWritesTheLineToTheLogFile()
    {
        // A fresh id keeps older log lines from matching.
        var line = "logged " + Guid.NewGuid();

        Logging.LogWarning(line);

        var log = File.ReadAllText(Path.Combine(TestEnvironment.ProgramData, "Oblero Systems", "installer.log"));
        Assert.Contains("[WARNING] " + line, log);
    }
}
