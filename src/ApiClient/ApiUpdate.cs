/*
 * Asks the server, by posting the installation's channel and version, whether a newer version is
 * available.
 */
using Installer.Models.Requests;
using Installer.Models.Responses;

namespace Installer.Client.ApiClient;

public static class ApiUpdate
{
    public static Task<ApiResult<GetUpdateResponse>> CheckUpdate(GetUpdateRequest request, Connection conn)
        => ApiRequest.Post<GetUpdateResponse>(conn, "update/check", request);
}
