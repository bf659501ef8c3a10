/*
 * Contract for installing, starting, stopping and removing a named service. Each call has a closes
 * flag that defaults to true.
 */
namespace SolviRo.Interfaces;

public interface IServiceManager
{
    void Install(string name, string binpath, bool closes = true);
    void Start(string name, bool closes = true);
    void Stop(string name, bool closes = true);
    void Remove(string name, bool closes = true);
}
