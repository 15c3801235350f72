/*
 * Outcome of an API call; Ok is zero, so results default to it.
 */
namespace MivoNix.Api.Model.Common;

public enum ApiResultStatus
{
    Ok,
    Error,
    Forbidden,
    Unauthorized,
    Invalid,
    NotFound,
    Conflict
}
