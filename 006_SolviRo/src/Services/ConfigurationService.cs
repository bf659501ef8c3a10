/*
 * Builds one snapshot of application settings from IConfiguration keys and two process environment
 * variables, nesting the RabbitMQ and email (SMTP, SendGrid) sections inside a single
 * ConfigurationData object. ReadConfigurationData builds the nested section objects first and then
 * the top-level object that holds them. If any conversion fails, the error is logged with request
 * context and the whole result is null, so callers must check for null.
 */
using Microsoft.Extensions.Configuration;
using ElraTo;
using SolviRo.Interfaces;
using SolviRo.Models;
using System.Runtime.InteropServices;

namespace SolviRo.Services
{
  public class ConfigurationService : IConfigurationService
  {
    public ConfigurationService(PublicVariables publicVariables, ILogger<ConfigurationService> logger, IConfiguration configuration)
    {
      _publicVariables = publicVariables;
      _logger = logger;
      _configuration = configuration;
    }

    private readonly PublicVariables _publicVariables;
    private readonly ILogger<ConfigurationService> _logger;
    private readonly IConfiguration _configuration;
    /// <summary>
    /// The request details passed in are used only for the failure log line. A missing key gives
    /// false for a flag, 0 for a number and null for a string, because Convert treats a null string
    /// that way; for example, an absent "RabbitMq:PrefetchCount" yields 0.
    /// </summary>
    public ConfigurationData ReadConfigurationData(string guid, string ip, string method, string path, string user, int userid, string role)
    {
      try
      {
        // A present but unparsable value, such as "yes" for a flag or "abc" for a number, throws
        // FormatException and ends in the catch below.
        ConfigurationDataRabbitMq rabbitMq = new()
        {
          Enabled = Convert.ToBoolean(_configuration["RabbitMq:Enabled"]),
          PrefetchCount = Convert.ToInt32(_configuration["RabbitMq:PrefetchCount"]),
          ProcessQueue = Convert.ToBoolean(_configuration["RabbitMq:ProcessQueue"]),
          QueueName = _configuration["RabbitMq:QueueName"],
          RabbitMQHostName = _configuration["RabbitMq:HostName"],
          Username = _configuration["RabbitMq:UserName"],
        };
        ConfigurationDataEmailSmtp smtp = new()
        {
          Host = _configuration["Email:Smtp:Host"],
          EnableSsl = Convert.ToBoolean(_configuration["Email:Smtp:EnableSsl"]),
          Port = Convert.ToInt32(_configuration["Email:Smtp:Port"]),
          Username = _configuration["Email:Smtp:Username"],
        };
        ConfigurationDataEmailSendGrid sendgrid = new();
        ConfigurationDataEmail email = new()
        {
          Bcc = _configuration["Email:BCC"],
          DevelopBcc = _configuration["Email:DevelopBCC"],
          FromSenderEmail = _configuration["Email:FromSenderEmail"],
          FromSenderName = _configuration["Email:FromSenderName"],
          SendGrid = sendgrid,
          Smtp = smtp
        };        
        // InDocker and AspNetCoreUrl are read from the process environment instead of
        // IConfiguration, so they reflect how the host process was started.
        ConfigurationData configurationData = new()
        {
          AnonymousClients = Convert.ToBoolean(_configuration["AnonymousClients"]),
          DebugMode = Convert.ToBoolean(_configuration["DebugMode"]),
          InDocker = Convert.ToBoolean(Environment.GetEnvironmentVariable("DOTNET_RUNNING_IN_CONTAINER")),
          LogDaysHistory = Convert.ToInt32(_configuration["LogDaysHistory"]),
          LogHeaders = Convert.ToBoolean(_configuration["LogHeaders"]),
          LogToDb = Convert.ToBoolean(_configuration["LogToDb"]),
          SaveReceivedFiles = Convert.ToBoolean(_configuration["SaveReceivedFiles"]),
          Url = _configuration["Url"],
          UseIIS = Convert.ToBoolean(_configuration["UseIIS"]),
          RabbitMq = rabbitMq,
          Email = email,
          AspNetCoreUrl = Environment.GetEnvironmentVariable("ASPNETCORE_URLS"),
          MaintenanceMode = Convert.ToBoolean(_configuration["MaintenanceMode"]),
        };
        return configurationData;
      }
      catch (Exception ex)
      {
        // The 500 status code is only logged here as context; no response is written.
        _logger.LogCritical(ex, "SessionID: {Guid} {ClientIP} {StatusCode} {RequestMethod} {RequestPath} User: {UserName} - ReadConfigurationDataAsync", guid, ip, StatusCodes.Status500InternalServerError, method, path, user);
        // The caller gets null rather than a partially filled object.
        return null;
      }
    }
  }
}
