using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using GalsaTo.Classes;
using GalsaTo.Interfaces.ASSIST;

namespace GalsaTo.Services;

/// <summary>
/// Creates the Assist database (AssistDbName) and checks its diet-menu schedule table, whose columns
/// are those of AssistDietMenuSchedule.
/// </summary>
public class DbAssistOperations(ILogger<DbAssistOperations> logger, IConfiguration configuration) : IDbAssistOperations
{
    private readonly ILogger<DbAssistOperations> _logger = logger;
    private readonly IConfiguration _configuration = configuration;

    /// <summary>
    /// The log flag silences only the information messages. Failures are always logged as critical.
    /// </summary>
    public async Task<bool> CheckCreateBdAssistAsync(bool log = true)
    {
        try
        {
            await DbSchema.EnsureDatabaseAsync(_configuration["ConnectionStrings:MSSqlConnection"] ?? "", AssistDbName());
            if (log) _logger.LogInformation("CheckCreateBdAssistAsync - {db} ready", AssistDbName());
            // Runs only once the database exists. Its result becomes the result of the whole
            // check.
            return await FixDietMenuSchedulesTableAsync(log);
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "CheckCreateBdAssistAsync - {ex}", ex.Message);
            return false;
        }
    }

    public async Task<bool> FixDietMenuSchedulesTableAsync(bool log = true)
    {
        try
        {
            await using var connection = await DbSchema.OpenAsync(_configuration["ConnectionStrings:MSSqlConnection"] ?? "", AssistDbName());
            // DietMenuScheduleIsEnabled defaults to 1, so rows inserted without it count as
            // enabled.
            await DbSchema.EnsureTablesAsync(connection,
                ("DietMenuSchedules", "CREATE TABLE dbo.DietMenuSchedules (DietMenuScheduleId INT IDENTITY(1,1) PRIMARY KEY, " +
                    "DietMenuScheduleName NVARCHAR(100) NULL, DietMenuId INT NOT NULL, StartDate DATETIME NOT NULL, EndDate DATETIME NOT NULL, " +
                    "DietMenuScheduleIsEnabled INT NOT NULL DEFAULT 1);"));
            if (log) _logger.LogInformation("FixDietMenuSchedulesTableAsync - DietMenuSchedules ready");
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "FixDietMenuSchedulesTableAsync - {ex}", ex.Message);
            return false;
        }
    }

    private string AssistDbName() => _configuration["AssistDbName"] ?? "BDAssist_Pdv";
}
