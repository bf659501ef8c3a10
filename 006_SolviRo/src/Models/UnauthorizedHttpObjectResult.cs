/*
 * Minimal API result that always sets status 401 and writes its body. A string body is written as
 * raw text; anything else, including null, is serialized as JSON. The explicit
 * IStatusCodeHttpResult member exposes the same code as a nullable int.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Metadata;
using System.Net.Mime;

namespace SolviRo.Models;
public class UnauthorizedHttpObjectResult : IResult, IStatusCodeHttpResult
{
    private readonly object? _body;
    public UnauthorizedHttpObjectResult(object? body)
    {
        _body = body;
    }

    public int StatusCode => StatusCodes.Status401Unauthorized;
    int? IStatusCodeHttpResult.StatusCode => StatusCode;
    public async Task ExecuteAsync(HttpContext httpContext)
    {
        ArgumentNullException.ThrowIfNull(httpContext);

        httpContext.Response.StatusCode = StatusCode;

        // The string case sets no content type, while WriteAsJsonAsync sets a JSON one.
        if (_body is string)
        {
            await httpContext.Response.WriteAsync((string)_body);
        }
        else
        {
            await httpContext.Response.WriteAsJsonAsync(_body);
        }
    }
}
