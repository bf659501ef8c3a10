using SolviRo.Interfaces;

namespace SolviRo.Services;

/// <summary>
/// HTTP client of the PDV backend (PdvBackendUrl); no caller uses a member yet.
/// </summary>
public class PdvApiClient : IPdvApiClient
{
}
