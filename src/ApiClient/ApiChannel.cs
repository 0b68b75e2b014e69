/*
 * Channel lookups on the update server, each a GET whose failure comes back as a Failed result
 * rather than an exception.
 */
using Installer.Models.Responses;

namespace Installer.Client.ApiClient;

public static class ApiChannel
{
    public static Task<ApiResult<ChannelResponse>> GetChannel(Guid id, Connection conn)
        => ApiRequest.Get<ChannelResponse>(conn, $"channels/{id}");

    public static Task<ApiResult<List<ChannelResponse>>> GetAllChannels(Connection conn)
        => ApiRequest.Get<List<ChannelResponse>>(conn, "channels");
}
