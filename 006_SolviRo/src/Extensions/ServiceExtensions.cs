/*
 * Registers a CORS policy named "CorsPolicy" that accepts credentialed requests with any header
 * and method from the configured "FrontendOrigin", or from a localhost default when that key is
 * unset.
 */
namespace SolviRo.Extensions
{
    public static class ServiceExtensions
    {
        public static void ConfigureCors(this IServiceCollection services, IConfiguration configuration)
        {
            var frontendOrigin = configuration["FrontendOrigin"] ?? "http://localhost:8080";
            
            services.AddCors(options =>
            {
                options.AddPolicy("CorsPolicy", builder => builder
                .WithOrigins(frontendOrigin) // Aceita apenas a origem configurada
                .AllowAnyHeader()
                .AllowAnyMethod()
                .AllowCredentials());
            });
        }
    }
}
