namespace SolviRo.Models;

/// <summary>
/// Usuario de la API (AuthDbName).
/// </summary>
public class User
{
    public int UserId { get; set; }
    public string Username { get; set; } = string.Empty;
    public string Role { get; set; } = string.Empty;
}
