/*
 * Contract for reading configuration data, given request and caller details.
 */
using SolviRo.Models;

namespace SolviRo.Interfaces;

public interface IConfigurationService
{
    ConfigurationData ReadConfigurationData(string guid, string ip, string method, string path, string user, int userid, string role);
}
