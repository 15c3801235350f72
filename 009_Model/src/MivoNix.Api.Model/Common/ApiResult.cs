/*
 * Result of an API call that carries no value: a status plus an optional success message, conflict
 * message or list of errors, each built through a static factory. FromHttpResponse turns an HTTP
 * response into one of these by its status code.
 */
using System.Net.Http;

namespace MivoNix.Api.Model.Common;

public class ApiResult : ApiResultBase
{
    public ApiResult(ApiResultStatus status)
    {
        Status = status;
    }

    /// <summary>
    /// Used by the Success factories; Status keeps its default, Ok, because Ok is the first
    /// ApiResultStatus member.
    /// </summary>
    private ApiResult()
    {
    }

    ///
    /// Sunny day scenarios
    ///
    public static ApiResult Success()
    {
        return new ApiResult();
    }

    public static ApiResult Success(string successMessage)
    {
        return new ApiResult {SuccessMessage = successMessage};
    }

    ///
    /// Rainy day scenarios
    ///
    public static ApiResult Error(params string[] errorMessages)
    {
        // Each argument becomes one entry in Errors; with no arguments Errors is an empty array.
        return new ApiResult(ApiResultStatus.Error) {Errors = errorMessages};
    }

    public static ApiResult NotFound()
    {
        return new ApiResult(ApiResultStatus.NotFound);
    }

    public static ApiResult Forbidden()
    {
        return new ApiResult(ApiResultStatus.Forbidden);
    }

    public static ApiResult Unauthorized()
    {
        return new ApiResult(ApiResultStatus.Unauthorized);
    }

    public static ApiResult Conflict(string message)
    {
        return new ApiResult(ApiResultStatus.Conflict) {ConflictMessage = message};
    }

    public static ApiResult Invalid()
    {
        return new ApiResult(ApiResultStatus.Invalid);
    }

    public static ApiResult FromHttpResponse(HttpResponseMessage httpResponse)
    {
        // Only these seven codes are mapped; any other, including 2xx codes such as 204, becomes
        // an Error with two entries, the prefix and then the reason phrase.
        return httpResponse.StatusCode switch
        {
            System.Net.HttpStatusCode.OK => Success(),
            System.Net.HttpStatusCode.NotFound => NotFound(),
            System.Net.HttpStatusCode.Conflict => Conflict(httpResponse.ReasonPhrase),
            System.Net.HttpStatusCode.BadRequest => Invalid(),
            System.Net.HttpStatusCode.Forbidden => Forbidden(),
            System.Net.HttpStatusCode.InternalServerError => Error("Internal server error: ", httpResponse.ReasonPhrase),
            System.Net.HttpStatusCode.Unauthorized => Unauthorized(),
            _ => Error("Unknown error: ", httpResponse.ReasonPhrase)
        };
    }
}
