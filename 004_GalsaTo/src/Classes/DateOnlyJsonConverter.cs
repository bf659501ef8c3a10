/*
 * Converts DateOnly to and from JSON strings, accepting several input layouts when reading and
 * always writing yyyy-MM-dd.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GalsaTo.Classes
{
    /// <summary>
    /// Permite deserializar GeneratedReportDate en múltiples formatos
    /// y evitar 400 por desajustes client/server.
    /// </summary>
    public sealed class DateOnlyJsonConverter : JsonConverter<DateOnly>
    {
        /// <summary>
        /// Tried together with the invariant culture; for example "05/03/2024" matches dd/MM/yyyy
        /// and yields 5 March 2024, not May 3.
        /// </summary>
        private static readonly string[] SupportedFormats =
        {
            "yyyy-MM-dd",
            "yyyyMMdd",
            "dd/MM/yyyy",
            "yyyy-MM-dd HH:mm:ss",
            "yyyy-MM-ddTHH:mm:ss",
            "yyyy-MM-ddTHH:mm:ss.fff",
            "yyyy-MM-ddTHH:mm:ssK"
        };

        /// <summary>
        /// Attempts run in order: the exact formats, then a general DateTimeOffset parse whose
        /// DateTime keeps the clock date as written, then a general DateOnly parse; the first
        /// success wins.
        /// </summary>
        public override DateOnly Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.String)
            {
                var value = reader.GetString();
                // Empty or whitespace strings yield default(DateOnly), 0001-01-01, rather than an
                // error.
                if (string.IsNullOrWhiteSpace(value))
                    return default;

                if (DateOnly.TryParseExact(value, SupportedFormats,
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out var exact))
                    return exact;

                // ISO con DateTime completo, convertir a solo fecha
                if (DateTimeOffset.TryParse(
                    value,
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.AllowLeadingWhite
                    | DateTimeStyles.AllowTrailingWhite
                    | DateTimeStyles.AllowInnerWhite
                    | DateTimeStyles.AssumeLocal,
                    out var dateTime))
                    return DateOnly.FromDateTime(dateTime.DateTime);

                // Último intento
                if (DateOnly.TryParse(value, CultureInfo.InvariantCulture,
                    DateTimeStyles.AllowWhiteSpaces, out exact))
                    return exact;
            }

            // Reached by any non-string token and by any string that none of the three attempts
            // accepts.
            throw new JsonException("Formato inválido para GeneratedReportDate.");
        }

        public override void Write(Utf8JsonWriter writer, DateOnly value, JsonSerializerOptions options)
        {
            // The invariant culture keeps the output the same regardless of the server's regional
            // settings.
            writer.WriteStringValue(value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        }
    }
}
