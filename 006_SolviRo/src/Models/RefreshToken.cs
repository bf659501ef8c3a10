namespace SolviRo.Models;

/// <summary>
/// Registro de un refresh token emitido para mantener sesiones de larga duración.
/// </summary>
public class RefreshToken
{
    /// <summary>Identificador único del refresh token.</summary>
    public Guid RefreshTokenId { get; set; }

    /// <summary>Usuario propietario.</summary>
    public int UserId { get; set; }

    /// <summary>Fecha/hora de expiración en UTC.</summary>
    public DateTime ExpiresAtUtc { get; set; }

    /// <summary>Fecha/hora en que se revocó el token (si aplica).</summary>
    public DateTime? RevokedAtUtc { get; set; }

    /// <summary>Determina si el refresh token está activo.</summary>
    public bool IsActive => RevokedAtUtc is null && DateTime.UtcNow <= ExpiresAtUtc;
}
