// The files import Microsoft.Data.SqlClient, which does not load under Mono; their SQL Server types come from
// System.Data.SqlClient through the global aliases in SyneDor.csproj, so this namespace only has to exist.
namespace Microsoft.Data.SqlClient
{
}
