namespace SolviRo.Models;

/// <summary>
/// Solicitud de revocación de tokens: un refresh token específico, todos los del usuario, o cierre administrativo de sesión.
/// </summary>
public class RevokeRequest
{
    /// <summary>
    /// Refresh token a revocar (mutuamente exclusivo con <see cref="All"/>).
    /// </summary>
    public string? RefreshToken { get; set; }

    /// <summary>
    /// Si es <c>true</c>, revoca todos los refresh tokens del usuario autenticado.
    /// No puede combinarse con <see cref="RefreshToken"/>.
    /// </summary>
    public bool All { get; set; } = false;

    /// <summary>
    /// Motivo administrativo (opcional), persistido con <c>TokenRevocationLog</c> junto con el usuario que ejecuta la acción.
    /// </summary>
    public string? Reason { get; set; }
}

/// <summary>
/// Cuerpo opcional para <c>POST /auth/users/{id}/revoke</c>: solo permite un <c>TokenRevocationLog.Reason</c> adicional.
/// </summary>
public sealed class AdminRevokeRequest
{
    /// <summary>
    /// Motivo administrativo opcional.
    /// </summary>
    public string? Reason { get; set; }
}
