/*
 * Reasons an authentication attempt can fail; None (0) means no failure.
 */
namespace SolviRo.Models;

public enum AuthFailReason
{
    None = 0,
    NotFound = 1,
    Inactive = 2,
    Locked = 3,
    BadPassword = 4,
    InfrastructureUnavailable = 5
}
