/*
 * Contract for reading a system's version asynchronously, given request and caller details.
 */
using SolviRo.Models;

namespace SolviRo.Interfaces;

public interface IVersions
{
    Task<VersionResponse> ReadVersionAsync(int system, string guid, string ip, string method, string path, string user, int userid, string role);
}
