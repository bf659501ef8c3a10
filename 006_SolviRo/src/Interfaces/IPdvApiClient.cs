namespace SolviRo.Interfaces;

/// <summary>
/// HTTP client of the PDV backend (PdvBackendUrl).
/// </summary>
public interface IPdvApiClient
{
}
