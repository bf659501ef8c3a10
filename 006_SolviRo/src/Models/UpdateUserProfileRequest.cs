namespace SolviRo.Models;

/// <summary>
/// Datos de perfil que un usuario puede cambiar.
/// </summary>
public class UpdateUserProfileRequest
{
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Email { get; set; }
    public string? PhoneNumber { get; set; }
    public string? Notes { get; set; }
    public string? Observations { get; set; }
}
