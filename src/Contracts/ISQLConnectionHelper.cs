/*
 * Resolves the connection string of a database type; SQLConnectionHelper implements it.
 */
using WelbeRex.Core.Infrastructure.Domain.Enums;

namespace WelbeRex.Core.Infrastructure.SQL.Contracts
{
    public interface ISQLConnectionHelper
    {
        string GetConnectionStringByType(ConnectionStringType connectionStringType);
    }
}
