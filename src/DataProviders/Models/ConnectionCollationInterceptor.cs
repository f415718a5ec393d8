/*
 * Hooks EF Core's connection-opened events to run a SET NAMES statement on each connection it
 * opens. This makes the session character set and collation utf8mb4 before any query runs.
 */
using Microsoft.EntityFrameworkCore.Diagnostics;
using System.Data.Common;

namespace ALDENO.DataProviders.Models;

/// <summary>
/// Sets utf8mb4 collation on each MySQL connection so string comparisons
/// use the declared collation.
/// </summary>
internal sealed class ConnectionCollationInterceptor : DbConnectionInterceptor
{
    private const string SetCollation = "SET NAMES utf8mb4 COLLATE utf8mb4_general_ci";

    /// <summary>
    /// Runs when the connection was opened synchronously; the async override covers the other path,
    /// so both must send the same statement.
    /// </summary>
    public override void ConnectionOpened(DbConnection connection, ConnectionEndEventData eventData)
    {
        using var cmd = connection.CreateCommand();
        cmd.CommandText = SetCollation;
        cmd.ExecuteNonQuery();
    }

    public override async Task ConnectionOpenedAsync(DbConnection connection, ConnectionEndEventData eventData, CancellationToken cancellationToken = default)
    {
        await using var cmd = connection.CreateCommand();
        cmd.CommandText = SetCollation;
        await cmd.ExecuteNonQueryAsync(cancellationToken);
    }
}
