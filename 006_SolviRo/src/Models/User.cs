/*
 * Row of the Users table as AuthService maps it, without the password hash; FailedLoginCount and
 * LockoutEndUtc hold the sign-in lockout state.
 */
namespace SolviRo.Models;

/// <summary>
/// Usuario de la API (AuthDbName).
/// </summary>
public class User
{
    public int UserId { get; set; }
    public string Username { get; set; } = string.Empty;
    public string Role { get; set; } = string.Empty;
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Email { get; set; }
    public string? PhoneNumber { get; set; }
    public string? Notes { get; set; }
    public string? Observations { get; set; }
    public bool IsActive { get; set; } = true;
    public int FailedLoginCount { get; set; }
    /// <summary>
    /// UTC; sign-in is refused while this lies in the future.
    /// </summary>
    public DateTime? LockoutEndUtc { get; set; }
}
