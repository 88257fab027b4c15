/*
 * Names the databases a repository can ask SQLConnectionHelper for. The helper resolves only
 * SlamXConnection; Default and DefaultConnection name the same default database, so they carry
 * its value.
 */
namespace WelbeRex.Core.Infrastructure.Domain.Enums
{
    public enum ConnectionStringType
    {
        SlamXConnection,
        Default = SlamXConnection,
        DefaultConnection = SlamXConnection
    }
}
