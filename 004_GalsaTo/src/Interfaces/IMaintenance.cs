namespace GalsaTo.Interfaces;

/// <summary>
/// Mantenimiento de la BD local pdv.
/// </summary>
public interface IMaintenance
{
    /// <summary>
    /// Returns true when the local pdv database could be read.
    /// </summary>
    Task<bool> ReadBDPdvAsync();
}
