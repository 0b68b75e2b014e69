/*
 * Product lookups on the update server: one product by id, all products, and the product's current
 * version on a channel. Each is a GET through ApiRequest, and a failure yields a Failed result
 * with a null Value.
 */
using Installer.Models.Responses;

namespace Installer.Client.ApiClient;

public static class ApiProduct
{
    public static Task<ApiResult<ProductResponse>> GetProduct(Guid id, Connection conn)
        => ApiRequest.Get<ProductResponse>(conn, $"products/{id}");

    public static Task<ApiResult<List<ProductResponse>>> GetAllProducts(Connection conn)
        => ApiRequest.Get<List<ProductResponse>>(conn, "products");

    /// <summary>
    /// The newest installable version of the product on the channel.
    /// </summary>
    public static Task<ApiResult<ProductVersionResponse>> GetCurrent(Guid productId, Guid channelId, Connection conn)
        => ApiRequest.Get<ProductVersionResponse>(conn, $"products/{productId}/channels/{channelId}/current");
}
