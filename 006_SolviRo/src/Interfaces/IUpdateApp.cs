namespace SolviRo.Interfaces;

public interface IUpdateApp
{
    /// <summary>
    /// Checa ou baixa as atualizações do(s) aplicativo(s).
    /// </summary>
    Task<string> CheckUpdate(bool force = false, bool startup = false);
}
