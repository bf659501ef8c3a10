using System.Diagnostics;

namespace SolviRo.Middleware;

public static class TimeActionFilter
{
    /// <summary>
    /// Times each request and sends the elapsed milliseconds back in the X-Elapsed-Time header.
    /// </summary>
    public static WebApplication UseTimeActionFilter(this WebApplication app)
    {
        app.Use(async (context, next) =>
        {
            var stopwatch = Stopwatch.StartNew();
            context.Response.OnStarting(() =>
            {
                context.Response.Headers["X-Elapsed-Time"] = stopwatch.ElapsedMilliseconds.ToString();
                return Task.CompletedTask;
            });
            await next();
        });
        return app;
    }
}
