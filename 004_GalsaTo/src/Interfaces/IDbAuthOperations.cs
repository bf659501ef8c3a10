namespace GalsaTo.Interfaces;

/// <summary>
/// Operaciones sobre la base AUTH.
/// </summary>
public interface IDbAuthOperations
{
    /// <summary>
    /// Returns true when the AUTH database exists or was created.
    /// </summary>
    Task<bool> CheckCreateBdAuthAsync();
}
