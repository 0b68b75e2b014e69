namespace Installer.Client.ApiClient;

/// <summary>
/// Where the update server is; the key, when set, goes with every request.
/// </summary>
public class Connection
{
    public string Url { get; set; } = "";
    public string ApiKey { get; set; } = "";
}

public enum ResultType
{
    Success,
    Failed,
}

/// <summary>
/// A query's answer; Value is null when the query failed.
/// </summary>
public class ApiResult<T>
{
    public ApiResult(ResultType code, T? value)
    {
        Code = code;
        Value = value;
    }

    public ResultType Code { get; }
    public T? Value { get; }
}
