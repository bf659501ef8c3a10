namespace SolviRo.Models;

/// <summary>
/// Resultado del intento de autenticación de un usuario.
/// </summary>
public sealed class AuthenticateResult
{
    /// <summary>
    /// Indica si la autenticación se completó satisfactoriamente.
    /// </summary>
    public bool Succeeded => FailReason == AuthFailReason.None && User is not null;

    /// <summary>
    /// Usuario autenticado o <see langword="null"/> cuando la autenticación falló.
    /// </summary>
    public User? User { get; init; }

    /// <summary>
    /// Username usado para la autenticación (para auditoría).
    /// </summary>
    public string UsernameAttempted { get; init; } = string.Empty;

    /// <summary>
    /// Identificador del usuario afectado por el resultado, si se conoce (p. ej. fallas por contraseña incorrecta o cuenta inactiva).
    /// </summary>
    public int? UserId { get; init; }

    /// <summary>
    /// Motivo de falla cuando <see cref="Succeeded"/> es <see langword="false"/>.
    /// </summary>
    public AuthFailReason FailReason { get; init; } = AuthFailReason.NotFound;

    /// <summary>
    /// Indica si el fallo se debió a infraestructura (p. ej. base de datos no disponible).
    /// </summary>
    public bool IsInfrastructureFailure => FailReason == AuthFailReason.InfrastructureUnavailable;
}
