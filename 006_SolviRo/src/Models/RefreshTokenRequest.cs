using System.ComponentModel.DataAnnotations;

namespace SolviRo.Models;

/// <summary>
/// Solicitud para refrescar un access token usando un refresh token existente.
/// </summary>
public class RefreshTokenRequest
{
    /// <summary>Refresh token emitido por la API.</summary>
    [Required]
    public string Token { get; set; } = string.Empty;
}
