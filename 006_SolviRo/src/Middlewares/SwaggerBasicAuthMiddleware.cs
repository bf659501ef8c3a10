/*
 * Guards every path under /swagger with HTTP Basic authentication against the SwaggerAuth:Username
 * and SwaggerAuth:Password settings, and passes other paths straight on. A request is let in only
 * when the header parses, its Base64 payload decodes and holds a colon, and both parts equal the
 * configured values. Any failure along the way ends in a 401 carrying a WWW-Authenticate: Basic
 * header. If either setting is empty or missing, no credentials can succeed.
 */
using System.Net.Http.Headers;
using System.Text;

namespace SolviRo.Middlewares
{
    public class SwaggerBasicAuthMiddleware  
    {
        private readonly RequestDelegate next;
        private readonly IConfiguration _configuration;
        private readonly ILogger<SwaggerBasicAuthMiddleware> _logger;

        public SwaggerBasicAuthMiddleware(RequestDelegate next, IConfiguration configuration, ILogger<SwaggerBasicAuthMiddleware> logger)
        {
            this.next = next;
            _configuration = configuration;
            _logger = logger;
        }

        public async Task InvokeAsync(HttpContext context)  
        {  
            if (context.Request.Path.StartsWithSegments("/swagger"))
            {
                string? authHeader = context.Request.Headers["Authorization"];
                // The scheme prefix check is case-sensitive, so a header starting with lowercase
                // basic is refused. TryParse then separates the scheme from the encoded parameter.
                if (authHeader != null && authHeader.StartsWith("Basic ")
                    && AuthenticationHeaderValue.TryParse(authHeader, out var headerValue)
                    && !string.IsNullOrEmpty(headerValue.Parameter))
                {
                    // Get the encoded username and password  
                    var encodedUsernamePassword = headerValue.Parameter;
                  
                    // Decode from Base64 to string  
                    var buffer = new byte[(encodedUsernamePassword.Length * 3 / 4) + 3];
                    // The buffer is length*3/4 bytes plus 3 of slack, which covers any valid
                    // Base64 input: a 12-character string gets a 12-byte buffer and decodes to at
                    // most 9 bytes. Invalid Base64 makes TryFromBase64String return false, and the
                    // request falls through to the 401.
                    if (Convert.TryFromBase64String(encodedUsernamePassword, buffer, out int bytesWritten))
                    {
                        string decodedUsernamePassword = Encoding.UTF8.GetString(buffer, 0, bytesWritten);  
                  
                        // Split username and password  
                        int separatorIndex = decodedUsernamePassword.IndexOf(':');
                        // Only the first colon splits the text, so a password may contain colons:
                        // u:a:b gives username u and password a:b. Text with no colon is refused.
                        if (separatorIndex >= 0)
                        {
                            string username = decodedUsernamePassword.Substring(0, separatorIndex);  
                            string password = decodedUsernamePassword.Substring(separatorIndex + 1);  
                     
                            // Check if login is correct  
                            string? expectedUsername = _configuration["SwaggerAuth:Username"];
                            string? expectedPassword = _configuration["SwaggerAuth:Password"];
                            // Both comparisons are ordinal and case-sensitive.
                            if (!string.IsNullOrEmpty(expectedUsername) && !string.IsNullOrEmpty(expectedPassword)
                                && username.Equals(expectedUsername) && password.Equals(expectedPassword))  
                            {  
                                // On success the rest of the pipeline serves the Swagger content,
                                // and the return skips the 401 response below.
                                await next.Invoke(context).ConfigureAwait(false);  
                                return;  
                            }  
                        }
                    }
                }

                // Return authentication type (causes browser to show login dialog)  
                context.Response.Headers["WWW-Authenticate"] = "Basic";

                // Return unauthorized  
                context.Response.StatusCode = 401;
            }
            else
            {
                    await next.Invoke(context).ConfigureAwait(false);
                  
            }
        }
    }

}
