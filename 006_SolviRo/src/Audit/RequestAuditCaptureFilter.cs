/*
 * Records an audit snapshot of a request in HttpContext.Items before the rest of the pipeline
 * runs, under Audit.Query, Audit.Headers, Audit.Body, Audit.Body.Truncated and Audit.ContentType.
 * Endpoints marked with NoAuditAttribute pass straight through. FullAuditBodyAttribute on the
 * endpoint can raise or override the body limit, or turn off redaction. Sensitive query values and
 * headers are masked with ***. JSON bodies are rewritten with sensitive property values replaced;
 * if parsing fails, a regex mask is applied and the text is wrapped as raw. The body is buffered
 * and rewound so later readers still get it from the start.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Primitives;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace SolviRo.Audit;

/// <summary>
/// Filtro de auditoria: captura body JSON, query parameters e headers de requisições HTTP.
/// Filtra dados sensíveis por padrão (tokens, passwords, API keys).
/// </summary>
public sealed class RequestAuditCaptureFilter : IAsyncResourceFilter
{
    // Tamanho máximo padrão para body de request (10 MB em caracteres)
    private const int MaxBodyChars = 10_000_000;
    /// <summary>
    /// Default limit when the endpoint has no FullAuditBody policy or its UseFullLimit is not true.
    /// It counts chars, not bytes.
    /// </summary>
    private const int MaxBodyCharsNormal = 200_000;

    // Lista de campos sensíveis que devem ser filtrados
    private static readonly HashSet<string> SensitiveKeys = new(StringComparer.OrdinalIgnoreCase)
    {
        "token",
        "accessToken",
        "access_token",
        "refreshToken",
        "refresh_token",
        "id_token",
        "authorization",
        "password",
        "pass",
        "secret",
        "client_secret",
        "apiKey",
        "apikey",
        "x-api-key",
        "bearer",
        "jwt",
        "session",
        "sid"
    };

    /// <summary>
    /// Each path awaits next once. Skipping or omitting the body only changes which Items keys get
    /// set; nothing in this filter reads them back.
    /// </summary>
    public async Task OnResourceExecutionAsync(ResourceExecutingContext context, ResourceExecutionDelegate next)
    {
        if (ShouldSkip(context))
        {
            await next();
            return;
        }

        var http = context.HttpContext;
        var request = http.Request;

        // Capture Query Parameters
        var rawQueryString = request.QueryString.Value;
        // Blank input comes back unchanged, so Audit.Query is set only for a non-blank query.
        var filteredQuery = FilterQuery(rawQueryString);
        if (!string.IsNullOrWhiteSpace(filteredQuery))
        {
            http.Items["Audit.Query"] = filteredQuery;
        }

        // Capture Headers (filtrados)
        var rawHeaders = FilterHeaders(request.Headers);
        // FilterHeaders returns null when no header qualified, which leaves Audit.Headers unset.
        if (!string.IsNullOrWhiteSpace(rawHeaders))
        {
            http.Items["Audit.Headers"] = rawHeaders;
        }

        // Capture Body JSON
        if (ShouldCaptureBody(request))
        {
            // A declared length above 50,000,000 bytes skips reading and stores a fixed
            // placeholder marked truncated. A request without Content-Length has null here, does
            // not match, and is read up to the char limit.
            if (request.ContentLength is > 50_000_000)
            {
                http.Items["Audit.Body"] = "{\"_omitted\":\"Content-Length too large\"}";
                http.Items["Audit.Body.Truncated"] = true;
                http.Items["Audit.ContentType"] = request.ContentType;
                await next();
                return;
            }

            // [FullAuditBody] no endpoint: pode ampliar o limite de captura e desativar a redação de campos sensiveis
            FullAuditBodyAttribute? fullPolicy = GetFullAuditPolicy(http);

            // Example: no attribute gives 200,000, and UseFullLimit gives 10,000,000. An override
            // of 500 replaces either, while an override of 0 or below is ignored.
            int maxChars = fullPolicy?.UseFullLimit == true ? MaxBodyChars : MaxBodyCharsNormal;
            if (fullPolicy?.MaxBodyCharsOverride is { } o && o > 0)
            {
                maxChars = o;
            }

            var (bodyText, truncated) = await ReadBodyUpToAsync(request, maxChars);

            // An empty body stores none of the three body keys, not even the truncated flag.
            if (!string.IsNullOrWhiteSpace(bodyText))
            {
                // With DisableRedaction the text is stored exactly as read, not parsed or
                // re-serialized.
                string stored = fullPolicy?.DisableRedaction == true
                    ? bodyText
                    : RedactJsonIfPossible(bodyText);

                http.Items["Audit.Body"] = stored;
                http.Items["Audit.Body.Truncated"] = truncated;
                http.Items["Audit.ContentType"] = request.ContentType;
            }
        }

        await next();
    }

    private static bool ShouldSkip(ResourceExecutingContext context)
    {
        var endpoint = context.HttpContext.GetEndpoint();
        return endpoint?.Metadata.GetMetadata<NoAuditAttribute>() != null;
    }

    private static FullAuditBodyAttribute? GetFullAuditPolicy(HttpContext http)
    {
        return http.GetEndpoint()?.Metadata.GetMetadata<FullAuditBodyAttribute>();
    }

    private static bool ShouldCaptureBody(HttpRequest request)
    {
        // The content type only has to contain application/json, case-insensitively, so a value
        // with a charset parameter still matches. GET and HEAD bodies are never captured.
        if (request.ContentType?.Contains("application/json", StringComparison.OrdinalIgnoreCase) != true)
        {
            return false;
        }

        return request.Method is "POST" or "PUT" or "PATCH" or "DELETE";
    }

    private static async Task<(string? text, bool truncated)> ReadBodyUpToAsync(HttpRequest request, int maxChars)
    {
        // Buffering lets the body be rewound below. leaveOpen keeps the request stream open when
        // the reader is disposed.
        request.EnableBuffering();

        using var reader = new StreamReader(
            request.Body,
            Encoding.UTF8,
            detectEncodingFromByteOrderMarks: false,
            bufferSize: 16 * 1024,
            leaveOpen: true);

        // The initial capacity is capped at 256,000 so a large limit does not preallocate millions
        // of chars.
        var sb = new StringBuilder(Math.Min(maxChars, 256_000));
        var buffer = new char[16 * 1024];

        bool truncated = false;

        while (true)
        {
            var read = await reader.ReadAsync(buffer, 0, buffer.Length);
            if (read <= 0)
            {
                break;
            }

            // Example with maxChars 20,000: the first 16,384-char chunk is appended whole. The
            // second leaves only 3,616 chars of room, so 3,616 are appended and truncated is set.
            // A body of exactly the limit ends on a zero read and is not flagged.
            var remaining = maxChars - sb.Length;
            // This is reached when a previous chunk filled the limit exactly and more data still
            // arrives.
            if (remaining <= 0)
            {
                truncated = true;
                break;
            }

            if (read > remaining)
            {
                sb.Append(buffer, 0, remaining);
                truncated = true;
                break;
            }

            sb.Append(buffer, 0, read);
        }

        // The rewind is needed even after an early break, since reading may have stopped midway
        // through the stream.
        request.Body.Position = 0;

        // An empty body yields null, which the caller treats as no body.
        return (sb.Length == 0 ? null : sb.ToString(), truncated);
    }

    /// <summary>
    /// Filtra dados sensíveis da query string (tokens, passwords em parâmetros de URL)
    /// </summary>
    private static string? FilterQuery(string? rawQueryString)
    {
        if (string.IsNullOrWhiteSpace(rawQueryString))
        {
            return rawQueryString;
        }

        var result = rawQueryString;

        // Remove valores de parâmetros sensíveis mantendo a estrutura
        foreach (var sensitiveKey in SensitiveKeys)
        {
            // Padrão para capturar valores de query params sensíveis
            var pattern = $@"([?&]{Regex.Escape(sensitiveKey)}=)[^&]*";
            // Example: ?user=a&password=x&next=1 becomes ?user=a&password=***&next=1. The key must
            // follow ? or & and be followed directly by =, so the pass entry does not touch
            // password and mypassword= is not matched.
            result = Regex.Replace(result, pattern, "$1***", RegexOptions.IgnoreCase);
        }

        return result;
    }

    /// <summary>
    /// Filtra headers HTTP sensíveis, mantendo apenas os necessários para auditoria
    /// </summary>
    private static string? FilterHeaders(IHeaderDictionary headers)
    {
        // The case-insensitive dictionary lets a later masked entry overwrite an earlier safe-list
        // value of the same name.
        var filtered = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        // Headers seguros para auditoria
        var safeHeaders = new[]
        {
            "Content-Type",
            "Content-Length",
            "Host",
            "Origin",
            "Referer",
            "X-Forwarded-For",
            "X-Real-IP",
            "X-Request-ID",
            "User-Agent"
        };

        foreach (var header in safeHeaders)
        {
            // A multi-valued header is stored as its values joined by StringValues.ToString.
            if (headers.TryGetValue(header, out var values) && !StringValues.IsNullOrEmpty(values))
            {
                filtered[header] = values.ToString();
            }
        }

        // Headers de autenticação com valores sensíveis mascarados
        if (headers.TryGetValue("Authorization", out var authHeader) && !StringValues.IsNullOrEmpty(authHeader))
        {
            // For Authorization, Cookie and X-API-KEY only their presence is recorded; the value
            // is always ***.
            filtered["Authorization"] = "***";
        }

        if (headers.TryGetValue("Cookie", out var cookieHeader) && !StringValues.IsNullOrEmpty(cookieHeader))
        {
            filtered["Cookie"] = "***";
        }

        if (headers.TryGetValue("X-API-KEY", out var apiKeyHeader) && !StringValues.IsNullOrEmpty(apiKeyHeader))
        {
            filtered["X-API-KEY"] = "***";
        }

        // Headers customizados que possam conter dados sensíveis
        foreach (var header in headers)
        {
            var key = header.Key;
            // Any header whose name contains token, secret, apikey or api-key is masked, for
            // example X-Auth-Token. This also overrides a value copied from the safe list.
            if (key.Contains("token", StringComparison.OrdinalIgnoreCase) ||
                key.Contains("secret", StringComparison.OrdinalIgnoreCase) ||
                key.Contains("apikey", StringComparison.OrdinalIgnoreCase) ||
                key.Contains("api-key", StringComparison.OrdinalIgnoreCase))
            {
                filtered[key] = "***";
            }
        }

        // Result is a JSON object of header name to string, or null when nothing was kept.
        return filtered.Count == 0 ? null : JsonSerializer.Serialize(filtered);
    }

    private static string RedactJsonIfPossible(string body)
    {
        try
        {
            // The leading byte-order-mark character is removed before parsing, and the fallback
            // also works on this trimmed text.
            body = body.TrimStart('\uFEFF');
            using var document = JsonDocument.Parse(body);
            using var stream = new MemoryStream();
            using var writer = new Utf8JsonWriter(stream);
            WriteRedacted(writer, document.RootElement);
            writer.Flush();
            // Output is compact, re-serialized JSON, so the original whitespace and layout are not
            // kept.
            return Encoding.UTF8.GetString(stream.ToArray());
        }
        catch
        {
            // Bodies that are not valid JSON, including truncated ones, are wrapped as {"raw":
            // ...}; the values of sensitive keys are masked first, a string cut short included.
            foreach (var sensitiveKey in SensitiveKeys)
            {
                // After the quoted key and colon, this matches either a string whose closing quote
                // may be missing or an unquoted token ending at a comma, brace, bracket or
                // whitespace. Example: {"user":"a","password":"ab becomes
                // {"user":"a","password":"***".
                var pattern = $@"(""{Regex.Escape(sensitiveKey)}""\s*:\s*)(""(?:[^""\\]|\\.)*""?|[^,}}\]\s]*)";
                body = Regex.Replace(body, pattern, "$1\"***\"", RegexOptions.IgnoreCase);
            }

            // Serializing the text as a string keeps the stored value valid JSON even when the
            // body was not.
            return JsonSerializer.Serialize(new { raw = body });
        }
    }

    /// <summary>
    /// Property names are matched case-insensitively against SensitiveKeys at any depth. A match
    /// replaces the whole value, even an object or array, with the string ***. Example:
    /// {"auth":{"Password":1}} becomes {"auth":{"Password":"***"}}.
    /// </summary>
    private static void WriteRedacted(Utf8JsonWriter writer, JsonElement value)
    {
        switch (value.ValueKind)
        {
            case JsonValueKind.Object:
                writer.WriteStartObject();
                foreach (var property in value.EnumerateObject())
                {
                    writer.WritePropertyName(property.Name);
                    if (SensitiveKeys.Contains(property.Name))
                    {
                        writer.WriteStringValue("***");
                    }
                    else
                    {
                        WriteRedacted(writer, property.Value);
                    }
                }
                writer.WriteEndObject();
                break;
            case JsonValueKind.Array:
                writer.WriteStartArray();
                foreach (var item in value.EnumerateArray())
                {
                    WriteRedacted(writer, item);
                }
                writer.WriteEndArray();
                break;
            default:
                // Strings, numbers, booleans and null are copied unchanged.
                value.WriteTo(writer);
                break;
        }
    }
}
