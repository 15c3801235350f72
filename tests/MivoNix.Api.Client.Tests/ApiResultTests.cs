/*
 * Checks how ApiResult turns an HTTP response into a status and, in the typed form, into a parsed
 * value. Each listed code maps to one ApiResultStatus, and 204 NoContent, though a success code,
 * becomes Error like 500.
 */
using System.Net;
using MivoNix.Api.Model.Common;
using Xunit;

namespace MivoNix.Api.Client.Tests;

public class ApiResultTests
{
    [Theory]
    [InlineData(HttpStatusCode.OK, ApiResultStatus.Ok)]
    [InlineData(HttpStatusCode.NotFound, ApiResultStatus.NotFound)]
    [InlineData(HttpStatusCode.Conflict, ApiResultStatus.Conflict)]
    [InlineData(HttpStatusCode.BadRequest, ApiResultStatus.Invalid)]
    [InlineData(HttpStatusCode.Forbidden, ApiResultStatus.Forbidden)]
    [InlineData(HttpStatusCode.Unauthorized, ApiResultStatus.Unauthorized)]
    [InlineData(HttpStatusCode.InternalServerError, ApiResultStatus.Error)]
    [InlineData(HttpStatusCode.NoContent, ApiResultStatus.Error)]
    public async Task StatusCodeMapsToStatus(HttpStatusCode code, ApiResultStatus expected)
    {
        // A local function, so each factory call gets its own response message instead of sharing
        // one.
        HttpResponseMessage Response() => new(code) { Content = new StringContent("42") };
        Assert.Equal(expected, ApiResult.FromHttpResponse(Response()).Status);
        var typed = await ApiResult<int>.FromHttpResponseAsync(Response());
        Assert.Equal(expected, typed.Status);
        // The body "42" is read into Value only for 200; every other code leaves the default 0.
        Assert.Equal(code == HttpStatusCode.OK ? 42 : 0, typed.Value);
    }

    [Fact]
    public async Task UnreadableBodyIsAnError()
    {
        // A 200 whose body does not parse as JSON still ends as Error, with the reason placed
        // first in Errors.
        var result = await ApiResult<int>.FromHttpResponseAsync(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("not json") });
        Assert.Equal(ApiResultStatus.Error, result.Status);
        Assert.StartsWith("Error reading", result.Errors.First());
    }
}
