/*
 * Plain settable classes describing application settings: URLs, connection strings, feature
 * switches, a RabbitMQ section and an email section with nested SMTP and SendGrid parts. Most
 * flags are nullable bool, so an absent setting stays null and can be told apart from false. The
 * int fields fall back to 0 instead.
 */
namespace SolviRo.Models
{
    public class ConfigurationData
    {
        public string? Url { get; set; }
        public string? AspNetCoreUrl { get; set; }
        public bool? InDocker { get; set; }
        public string? ApiKey { get; set; }
        public string? StatDbConnection { get; set; }
        public string? RestDbConnection { get; set; }
        public string? LogsDbConnection { get; set; }

        /// <summary>
        /// A plain int, so an unset history length reads as 0 rather than null.
        /// </summary>
        public int LogDaysHistory { get; set; }

        public bool? DebugMode { get; set; }
        public bool? LogToDb { get; set; }
        public bool? SaveReceivedFiles { get; set; }
        public bool? AnonymousClients { get; set; }
        public bool? LogHeaders { get; set; }
        public bool? UseIIS { get; set; }
        public bool? MaintenanceMode { get; set; }
        /// <summary>
        /// Null when the section is absent, so callers must check before reading nested RabbitMQ
        /// values.
        /// </summary>
        public ConfigurationDataRabbitMq? RabbitMq { get; set; }
        public ConfigurationDataEmail? Email { get; set; }
    }


    public class ConfigurationDataRabbitMq
    {
        public string? RabbitMQHostName { get; set; }
        public bool? Enabled { get; set; }
        public string? QueueName { get; set; }
        public string? Username { get; set; }
        public string? Password { get; set; }
        /// <summary>
        /// Not nullable, so a missing prefetch count binds as 0.
        /// </summary>
        public int PrefetchCount { get; set; }
        public bool? ProcessQueue { get; set; }
    }

    public class ConfigurationDataEmail
    {
        public string? Bcc { get; set; }
        public string? DevelopBcc { get; set; }
        public string? FromSenderName { get; set; }
        public string? FromSenderEmail { get; set; }
        /// <summary>
        /// Smtp and SendGrid can each be set or left null on their own; nothing here chooses
        /// between them.
        /// </summary>
        public ConfigurationDataEmailSmtp? Smtp { get; set; }
        public ConfigurationDataEmailSendGrid? SendGrid { get; set; }
    }

    public class ConfigurationDataEmailSmtp
    {
        public string? Host { get; set; }
        public string? Username { get; set; }
        public string? Password { get; set; }
        public bool? EnableSsl { get; set; }
        /// <summary>
        /// Not nullable, so a missing port binds as 0.
        /// </summary>
        public int Port { get; set; }
    }

    public  class ConfigurationDataEmailSendGrid
    {
        public string? ApiKey { get; set; }
    }
}
