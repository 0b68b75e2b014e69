/*
 * Wraps product, version and channel lookups against the web API so callers get either the
 * response value or null. Each method opens a connection through WebApi.GetConnection, awaits one
 * ApiClient call, and turns any result code other than Success into null. The methods that take a
 * nullable id return null before sending any request when that id is null.
 */
using Installer.Client.Core.Utilities;
using Installer.Models.Responses;

using ApiProduct = Installer.Client.ApiClient.ApiProduct;
using ApiVersion = Installer.Client.ApiClient.ApiVersion;
using ApiChannel = Installer.Client.ApiClient.ApiChannel;

namespace Installer.Client.Core.Api;

public static class Api {
    public static async Task<ProductResponse?> GetProduct(Guid? prodId)
    {
        // A null id returns null here with no request, so the caller sees the same null as for a
        // failed lookup.
        if (prodId is null)
            return null;
        
        var get = await ApiProduct.GetProduct((Guid)prodId, WebApi.GetConnection());
        if (get.Code != ApiClient.ResultType.Success)
            return null;

        return get.Value;
    }

    public static async Task<List<ProductResponse>?> GetProducts()
    {
        // The result value is returned as is when the code is Success; there is no null or empty
        // check on the list.
        var get = await ApiProduct.GetAllProducts(WebApi.GetConnection());

        if (get.Code != ApiClient.ResultType.Success)
            return null;
        
        return get.Value;
    }
    
    public static async Task<ProductVersionResponse?> GetVersion(Guid? versId)
    {
        if (versId is null)
            return null;
        
        var get = await ApiVersion.GetVersion((Guid)versId, WebApi.GetConnection());
        if (get.Code != ApiClient.ResultType.Success)
            return null;
        
        return get.Value;
    }

    public static async Task<List<ProductVersionResponse>?> GetVersions()
    {
        var get = await ApiVersion.GetAllVersions(WebApi.GetConnection(), false);

        if (get.Code != ApiClient.ResultType.Success)
            return null;
        
        return get.Value;
    }

    public static async Task<ProductVersionResponse?> GetCurrent(Guid prodId, Guid chanId)
    {
        // Both ids are non-nullable, so there is no early return; only a non-Success result code
        // yields null.
        var get = await ApiProduct.GetCurrent(prodId, chanId, WebApi.GetConnection());
        if (get.Code != ApiClient.ResultType.Success)
            return null;
        
        return get.Value;
    }

    public static async Task<ChannelResponse?> GetChannel(Guid? chanId)
    {
        if (chanId is null)
            return null;
        
        var get = await ApiChannel.GetChannel((Guid)chanId, WebApi.GetConnection());
        if (get.Code != ApiClient.ResultType.Success)
            return null;
        
        return get.Value;
    }
    public static async Task<List<ChannelResponse>?> GetChannels()
    {
        var get = await ApiChannel.GetAllChannels(WebApi.GetConnection());

        if (get.Code != ApiClient.ResultType.Success)
            return null;
        
        return get.Value;
    }
}
