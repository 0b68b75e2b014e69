/*
 * Checks the client's catalogue queries against the sample catalogue. Names, required products,
 * versions, the current version for a channel and the channels come back as listed, and unknown or
 * null ids give null instead of throwing.
 */
using Installer.Client.Core.Api;

namespace Installer.Client.Core.Tests;

public class ApiTests
{
    [Fact]
    public async Task CatalogueQueriesAnswerFromTheServer()
    {
        Assert.Equal(new[] { "Sample App", "Sample Runtime", "Update Client" }, (await Api.Api.GetProducts())!.Select(x => x.Name));
        Assert.Equal(new[] { Sample.Runtime }, (await Api.Api.GetProduct(Sample.App))!.RequiredProducts);
        Assert.Equal("1.0.0", (await Api.Api.GetVersion(Sample.App100))!.ProductVersionNumber);
        Assert.Equal(5, (await Api.Api.GetVersions())!.Count);
        Assert.Equal(Sample.App110, (await Api.Api.GetCurrent(Sample.App, Sample.Beta))!.ProductVersionId);
        Assert.True((await Api.Api.GetChannel(Sample.Beta))!.AppendNameToVersion);
        Assert.Equal(new[] { "Stable", "Beta" }, (await Api.Api.GetChannels())!.Select(x => x.Name));
    }

    [Fact]
    public async Task UnknownOrMissingIdsGiveNull()
    {
        Assert.Null(await Api.Api.GetProduct(Guid.NewGuid()));
        Assert.Null(await Api.Api.GetProduct(null));
        Assert.Null(await Api.Api.GetVersion(Guid.NewGuid()));
        // The client product has no current version on the Beta channel, so this lookup also
        // yields null.
        Assert.Null(await Api.Api.GetCurrent(Sample.Client, Sample.Beta));
        Assert.Null(await Api.Api.GetChannel(Guid.NewGuid()));
    }
}
