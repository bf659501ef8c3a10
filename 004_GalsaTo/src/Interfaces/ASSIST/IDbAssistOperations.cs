namespace GalsaTo.Interfaces.ASSIST;

/// <summary>
/// Operaciones sobre la base de Asistencias (dietas, comidas, menús y parámetros).
/// </summary>
public interface IDbAssistOperations
{
    /// <summary>
    /// Returns true when the Assist database exists or was created. When log is false, progress is
    /// not written to the log.
    /// </summary>
    Task<bool> CheckCreateBdAssistAsync(bool log = true);

    /// <summary>
    /// Diagnóstico/reparación de la tabla de horarios de menús de dieta.
    /// </summary>
    Task<bool> FixDietMenuSchedulesTableAsync(bool log = true);
}
