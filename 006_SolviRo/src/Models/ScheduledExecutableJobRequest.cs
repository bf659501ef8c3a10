using System.ComponentModel.DataAnnotations;

namespace SolviRo.Models;

/// <summary>
/// Representa la solicitud para registrar un proceso programado con el scheduler en segundo plano.
/// </summary>
public class ScheduledExecutableJobRequest
{
    /// <summary>
    /// Argumento que se pasa al proceso ejecutado.
    /// </summary>
    [Required]
    public string Argument { get; set; } = null!;

    /// <summary>
    /// Horario en formato HH:mm en el que se debe ejecutar el proceso.
    /// </summary>
    [Required]
    public string ExecutionTime { get; set; } = null!;

    /// <summary>
    /// Indica si el proceso queda habilitado de inmediato. Por defecto es true.
    /// </summary>
    public bool Enabled { get; set; } = true;
}
