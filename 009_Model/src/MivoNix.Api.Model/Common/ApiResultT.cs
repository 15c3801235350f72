/*
 * Result of an API call that also carries a value of type T, built through static factories or
 * implicitly from a bare T. FromHttpResponseAsync maps an HTTP response's status code to a result,
 * reading the JSON body as T only on 200 OK. Results built from a status leave Value at T's
 * default, so Status tells whether Value is meaningful.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace MivoNix.Api.Model.Common;

public class ApiResult<T> : ApiResultBase
{
    public ApiResult(T value)
    {
        Value = value;
        // ValueType records the runtime type, which may be a subclass of T; for a null value it
        // stays null.
        if (Value != null)
        {
            ValueType = Value.GetType();
        }
    }

    /// <summary>
    /// Leaves Value at default(T) and ValueType null.
    /// </summary>
    public ApiResult(ApiResultStatus status)
    {
        Status = status;
    }

    public T Value { get; }

    public Type? ValueType { get; private set; }

    public static implicit operator T(ApiResult<T> result) => result.Value;

    /// <summary>
    /// Lets a method returning ApiResult&lt;T&gt; return a plain T, which becomes a Success with
    /// status Ok.
    /// </summary>
    public static implicit operator ApiResult<T>(T value) => Success(value);

    ///
    /// Sunny day scenarios
    ///
    public static ApiResult<T> Success(T value)
    {
        return new ApiResult<T>(value);
    }

    public static ApiResult<T> Success(T value, string successMessage)
    {
        return new ApiResult<T>(value) {SuccessMessage = successMessage};
    }

    ///
    /// Rainy day scenarios
    ///
    public static ApiResult<T> Error(params string[] errorMessages)
    {
        return new ApiResult<T>(ApiResultStatus.Error) {Errors = errorMessages};
    }

    public static ApiResult<T> NotFound()
    {
        return new ApiResult<T>(ApiResultStatus.NotFound);
    }

    public static ApiResult<T> Forbidden()
    {
        return new ApiResult<T>(ApiResultStatus.Forbidden);
    }

    public static ApiResult<T> Unauthorized()
    {
        return new ApiResult<T>(ApiResultStatus.Unauthorized);
    }

    public static ApiResult<T> Invalid()
    {
        return new ApiResult<T>(ApiResultStatus.Invalid);
    }

    public static ApiResult<T> Conflict(string message = "")
    {
        return new ApiResult<T>(ApiResultStatus.Conflict) {ConflictMessage = message};
    }

    public static async Task<ApiResult<T>> FromHttpResponseAsync(HttpResponseMessage httpResponse)
    {
        switch (httpResponse.StatusCode)
        {
            case System.Net.HttpStatusCode.OK:
                // A body that fails to parse as JSON T becomes an Error instead of a thrown
                // exception; a body that parses to null still yields Success with a null Value.
                try
                {
                    return Success(await httpResponse.Content.ReadFromJsonAsync<T>());
                }
                catch (Exception e)
                {
                    var errorMessage = "Error reading the http response content: ";
                    // Errors gets three entries: the prefix, the exception message and the inner
                    // exception's message, the last being null when there is no inner exception.
                    return Error(errorMessage, e.Message, e.InnerException?.Message);
                }

            case System.Net.HttpStatusCode.NotFound:
                return NotFound();
            case System.Net.HttpStatusCode.Conflict:
                return Conflict(httpResponse.ReasonPhrase);
            case System.Net.HttpStatusCode.BadRequest:
                return Invalid();
            case System.Net.HttpStatusCode.Forbidden:
                return Forbidden();
            case System.Net.HttpStatusCode.Unauthorized:
                return Unauthorized();
            case System.Net.HttpStatusCode.InternalServerError:
                return Error("Internal server error: ", httpResponse.ReasonPhrase);
            default:
                return Error("Unknown error: ", httpResponse.ReasonPhrase);
        }
    }
}
