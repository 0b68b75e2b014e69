// A caller of the library: installs version 1.0.0 of the sample product, updates, repairs and
// uninstalls it; with the argument "client", installs, checks and uninstalls the update client.
// Needs OBLERO_API_URL, ProgramFiles, ProgramData and APPDATA (see the README).

using Installer.Client.Core.Api;
using Installer.Models;

// Fixed ids select the product and its first version. The lookups below end in "!", so if a lookup
// returns null, the first member access on it throws.
var productId = new Guid("a0000000-0000-4000-8000-000000000001");
var firstVersionId = new Guid("b0000000-0000-4000-8000-000000000100");
// A single progress object with no handler is passed to every long-running call, so its reports
// are not shown.
var progress = new Progress<ProgressData>();

var products = await Api.GetProducts();
// A null product list is taken to mean the server did not answer; exit code 1 marks the run as
// failed.
if (products == null)
{
    Console.WriteLine("The update server does not answer at OBLERO_API_URL.");
    return 1;
}

Console.WriteLine("Products: " + string.Join(", ", products.Select(x => x.Name)));

// With the first argument "client", only the update client is handled, and the run returns before
// any product work.
if (args.FirstOrDefault() == "client")
{
    // The desktop runtime's installer would go here; it only runs where the runtime is missing.
    Console.WriteLine($"Client.EnsureStatus: {await Client.EnsureStatus(Array.Empty<byte>(), progress)}");
    Console.WriteLine($"Client.GetInstallStatus: {Client.GetInstallStatus()}, at {Client.GetPath()}");
    // The ?. operators print an empty version when either lookup returns null.
    Console.WriteLine($"Client.GetCurrentVersion: {(await Client.GetCurrentVersion())?.ProductVersionNumber}, latest {(await Client.GetLatestVersion())?.ProductVersionNumber}");
    Console.WriteLine($"Client.HasUpdate: {await Client.HasUpdate(false, false)}");
    Console.WriteLine($"Client.Uninstall: {await Client.Uninstall()}");
    return 0;
}

var product = (await Api.GetProduct(productId))!;
var channel = (await Api.GetChannel(product.DefaultChannelId))!;
var version = (await Api.GetVersion(firstVersionId))!;
// The pre-check code is only printed; the install below runs whatever the code says.
Console.WriteLine($"Install.PreCheck {product.Name} {version.ProductVersionNumber}: {Install.PreCheck(product, version.ProductVersionId, channel.ChannelId).Code}");

// Every shortcut and file type that the version offers is wrapped with only Original set, so the
// install is given all of them.
var options = new InstallationOptions
{
    Shortcuts = version.Shortcuts.Select(x => new LocalShortcut { Original = x }).ToList(),
    Extensions = version.FileExtensions.Select(x => new LocalFileExtension { Original = x }).ToList(),
};
Console.WriteLine($"Install.Execute: {await Install.Execute(product, version, channel, options, true, progress)}");

// The installation is read back as the product's default; the "!" means a missing one throws at
// inst.Name.
var inst = Config.GetDefault(productId)!;
Console.WriteLine($"Installed {inst.Name} {inst.Version} in {inst.Location}");

var update = await Update.CheckUpdate(inst.InstallationId);
Console.WriteLine($"Update.CheckUpdate: new version {update?.NewVersion}");
// The update steps run only when the check returned a result with NewVersion true; a null result
// skips them.
if (update is { NewVersion: true })
{
    Console.WriteLine($"Update.GetUpdateSize: {await Update.GetUpdateSize(inst.VersionId, update.AvailableVersion)} bytes");
    Console.WriteLine($"Update.CheckPreUpdate: {(await Update.CheckPreUpdate(inst.InstallationId, update)).Code}");
    Console.WriteLine($"Update.UpdateProduct: {await Update.UpdateProduct(inst.InstallationId, update.AvailableVersion, progress)}");
    // The version is read again by id, because inst holds the values read before the update.
    Console.WriteLine($"Now at version {Config.GetInstallation(inst.InstallationId)?.Version}");
}

// Repair gets the record read fresh by id, not the earlier inst.
Console.WriteLine($"Repair.Execute: {await Repair.Execute(Config.GetInstallation(inst.InstallationId)!, progress)}");
// As with the install, the uninstall pre-check code is only printed, and the removal runs
// regardless.
Console.WriteLine($"Uninstall.PreCheck: {(await Uninstall.PreCheck(inst.InstallationId)).Code}");
Console.WriteLine($"Uninstall.RemoveInstall: {Uninstall.RemoveInstall(inst.InstallationId)}");
return 0;
