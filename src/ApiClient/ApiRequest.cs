/*
 * Sends JSON requests to the update server and turns each answer into an ApiResult. Send builds
 * the URL from the connection and adds the key header and a JSON body when given. It returns the
 * response only on a success status. Get and Post then hand it to Read, which deserializes the
 * body and disposes the response.
 */
using System.Net.Http.Json;
using System.Text.Json;

namespace Installer.Client.ApiClient;

/// <summary>
/// JSON over HTTP to the update server. An error status or no answer is a failure, not an exception.
/// </summary>
internal static class ApiRequest
{
    private const string ApiKeyHeader = "X-Api-Key";
    /// <summary>
    /// One shared HttpClient serves every request of the process.
    /// </summary>
    private static readonly HttpClient _client = new();

    /// <summary>
    /// The response of a successful request, its body not yet read; null on failure.
    /// </summary>
    internal static async Task<HttpResponseMessage?> Send(Connection conn, HttpMethod method, string route, object? body = null)
    {
        var request = new HttpRequestMessage(method, conn.Url.TrimEnd('/') + "/" + route);
        if (!string.IsNullOrEmpty(conn.ApiKey))
            request.Headers.Add(ApiKeyHeader, conn.ApiKey);
        if (body != null)
            request.Content = JsonContent.Create(body, body.GetType());

        try
        {
            // ResponseHeadersRead returns once the headers arrive, so DownloadVersionAsync can
            // stream the body; whoever receives the response must dispose it.
            var response = await _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
            if (response.IsSuccessStatusCode)
                return response;

            // A response with an error status is disposed here, since the caller only gets null.
            response.Dispose();
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
        }

        // An error status, a connection failure or a timeout all end here as null.
        return null;
    }

    internal static async Task<ApiResult<T>> Get<T>(Connection conn, string route) => await Read<T>(await Send(conn, HttpMethod.Get, route));

    internal static async Task<ApiResult<T>> Post<T>(Connection conn, string route, object body) => await Read<T>(await Send(conn, HttpMethod.Post, route, body));

    private static async Task<ApiResult<T>> Read<T>(HttpResponseMessage? response)
    {
        if (response == null)
            return new ApiResult<T>(ResultType.Failed, default);

        using (response)
        {
            try
            {
                // A body that is the JSON literal null still gives Success, with a null Value.
                return new ApiResult<T>(ResultType.Success, await response.Content.ReadFromJsonAsync<T>());
            }
            catch (Exception ex) when (ex is JsonException or HttpRequestException)
            {
                return new ApiResult<T>(ResultType.Failed, default);
            }
        }
    }
}
