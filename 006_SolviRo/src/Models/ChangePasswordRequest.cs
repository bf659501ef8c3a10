using System.ComponentModel.DataAnnotations;

namespace SolviRo.Models;

/// <summary>
/// Solicitud para cambiar la contraseña del usuario autenticado.
/// </summary>
public class ChangePasswordRequest
{
    /// <summary>
    /// Contraseña actual del usuario. Requerida únicamente si el usuario ya tiene contraseña establecida.
    /// </summary>
    public string? CurrentPassword { get; set; }

    /// <summary>
    /// Nueva contraseña. Debe cumplir con la política configurada.
    /// </summary>
    [Required]
    public string NewPassword { get; set; } = "";
}
