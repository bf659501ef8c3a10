/*
 * Refuses requests to endpoints marked with StoreOpenAttribute outside the configured opening days
 * and hours, answering 503 with the schedule as JSON. Options are read through IOptionsSnapshot,
 * so they are recomputed for each request. Times are taken in the host's local time zone. The
 * check is skipped when UseOpenCloseDaysHours is false or OpenDays is null, and unmarked endpoints
 * always pass through.
 */
using Microsoft.Extensions.Options;
using SolviRo.Attributes;
using GalsaTo.Models;

namespace SolviRo.Middlewares
{
    public class StoreHoursMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly TimeZoneInfo _storeTimeZone;

        public StoreHoursMiddleware(RequestDelegate next)
        {
            _next = next;
            // Store hours are therefore read in the server's own zone, not in a zone taken from
            // configuration.
            _storeTimeZone = TimeZoneInfo.Local;  //Obtiene la zona horaria del sistema         
        }



        /// <summary>
        /// IOptionsSnapshot is a scoped service, so it is injected as an Invoke parameter rather
        /// than through the constructor, which runs once for the application.
        /// </summary>
        public async Task Invoke(HttpContext context, IOptionsSnapshot<StoreHoursOptions> optionsSnapshot)
        {

            StoreHoursOptions currentOptions = optionsSnapshot.Value;


            var endpoint = context.GetEndpoint();
            var storeOpenAttribute = endpoint?.Metadata.GetMetadata<StoreOpenAttribute>();

            if (storeOpenAttribute != null && currentOptions.UseOpenCloseDaysHours)
            {

                DateTime utcNow = DateTime.UtcNow;
                DateTime localTime = TimeZoneInfo.ConvertTimeFromUtc(utcNow, _storeTimeZone);
                var currentTime = localTime.TimeOfDay;
                // Day names come from DayOfWeek.ToString(), for example Monday, so OpenDays
                // entries must match those English names.
                var currentDayOfWeek = localTime.DayOfWeek.ToString();

                if (currentOptions.OpenDays != null)
                {
                    // Both bounds are inclusive: with OpenHours 09:00 and CloseHours 22:00, a
                    // request at 22:00:00 is served and one at 22:00:01 is refused. When OpenHours
                    // is later than CloseHours, every time of day falls outside the range.
                    if (!currentOptions.OpenDays.Contains(currentDayOfWeek) ||
                        currentTime < currentOptions.OpenHours ||
                        currentTime > currentOptions.CloseHours)
                    {
                        context.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
                        context.Response.ContentType = "application/json";
                        // The hh\:mm format prints only hours and minutes, so an OpenHours value
                        // of 09:30:45 appears as 09:30.
                        var result = new
                        {
                            message = "The store is currently closed.",
                            storeHours = new
                            {
                                openDays = currentOptions.OpenDays,
                                openHours = currentOptions.OpenHours.ToString(@"hh\:mm"),
                                closeHours = currentOptions.CloseHours.ToString(@"hh\:mm")
                            }
                        };
                        await context.Response.WriteAsJsonAsync(result);
                        return;
                    }
                }
            }

            await _next(context);
        }
    }
}
