/*
 * Gives each request a fresh GUID as its trace identifier, replacing the one ASP.NET Core
 * assigned, and echoes it in the x-trace-id response header. Code that reads TraceIdentifier sees
 * this value only if it runs after this middleware.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.Threading.Tasks;

namespace SolviRo.Middlewares
{
    public class TraceIdMiddleware
    {
        private readonly RequestDelegate _next;

        public TraceIdMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task InvokeAsync(HttpContext context)
        {            
            string traceId = Guid.NewGuid().ToString();
            context.TraceIdentifier = traceId; 
            context.Response.Headers["x-trace-id"] = traceId;

            await _next(context);
        }
    }
}
