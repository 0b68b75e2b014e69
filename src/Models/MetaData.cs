using Installer.Models.Responses;

namespace Installer.Models;

/// <summary>
/// The product, version and channel that an install, update or repair works on.
/// </summary>
public class MetaData
{
    public MetaData(ProductResponse product, ProductVersionResponse version, ChannelResponse channel)
    {
        Product = product;
        Version = version;
        Channel = channel;
    }

    public ProductResponse Product { get; }
    public ProductVersionResponse Version { get; }
    public ChannelResponse Channel { get; }
}

public class ProgressData
{
    public ProgressData(int value, int maximum, string text)
    {
        Value = value;
        Maximum = maximum;
        Text = text;
    }

    public int Value { get; }
    public int Maximum { get; }
    public string Text { get; set; }
}
