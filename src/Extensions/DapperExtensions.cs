/*
 * Wraps Dapper's async query and execute calls so that a failure is rethrown as a new Exception.
 * That exception carries the original error as InnerException. Its Data holds the SQL text, a
 * lowercased connection string cut before its credentials, and the parameter names and values.
 * Every public method follows the same path: it forwards its arguments unchanged to the matching
 * Dapper method. On failure it builds the wrapper, fills it through AddDetailsToException and
 * throws it. The class holds no state, so concurrent calls share nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Dapper;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Text.RegularExpressions;

namespace WelbeRex.Core.Infrastructure.SQL.Extensions
{
    /// <summary>
    /// Each method extends IDbConnection and forwards to the Dapper method of the same name without
    /// the Ext suffix.
    /// </summary>
    public static class DapperExtensions
    {
        //
        // Summary:
        //     Execute a query asynchronously using .NET 4.5 Task.
        //
        // Parameters:
        //   cnn:
        //     The connection to query on.
        //
        //   sql:
        //     The SQL to execute for this query.
        //
        //   param:
        //     The parameters to use for this query.
        //
        //   transaction:
        //     The transaction to use for this query.
        //
        //   commandTimeout:
        //     Number of seconds before command execution timeout.
        //
        //   commandType:
        //     Is it a stored proc or a batch?
        //
        // Returns:
        //     A sequence of data of the supplied type; if a basic type (int, string, etc) is
        //     queried then the data from the first column in assumed, otherwise an instance is
        //     created per row, and a direct column-name===member-name mapping is assumed (case insensitive).
        //
        //  Exceptions:
        //     All exceptions will be caught and re-thrown to the calling method. Also adds some additional
        //     data to the exception to help out with debugging. The exception data includes the query,
        //     the connection string without the credentials and the parameters.
        // 
        public static async Task<IEnumerable<T>> QueryAsyncExt<T>(this IDbConnection cnn, string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = null, CommandType? commandType = null)
        {
            // Only the awaited Dapper call is guarded. It covers opening a closed connection,
            // running the SQL and mapping rows to T.
            try
            {
                // ConfigureAwait(false) resumes without the caller's synchronization context.
                // Dapper buffers by default, so all rows are read before the task completes, and
                // mapping errors also land in this catch.
                return await cnn.QueryAsync<T>(sql, param, transaction, commandTimeout, commandType).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // A new Exception is thrown instead of ex, so the detail entries sit on an
                // exception created here. The original type, message and stack trace are reachable
                // only through InnerException. Callers that catch a specific type, such as
                // SqlException, must look at InnerException.
                var exception = new Exception("DapperExtensions.QueryAsyncExt query execution failed!", ex);
                // cnn.ConnectionString is read inside the catch and passed as is. The helper
                // lowercases and truncates its own copy.
                AddDetailsToException(exception, sql, param, cnn.ConnectionString);

                // Throwing the new object starts a fresh stack trace here. The Dapper frames
                // remain only on the inner exception.
                throw exception;
            }
        }


        //
        // Summary:
        //     Execute a query asynchronously using .NET 4.5 Task.
        //
        // Parameters:
        //   cnn:
        //     The connection to query on.
        //
        //   sql:
        //     The SQL to execute for this query.
        //
        //   param:
        //     The parameters to use for this query.
        //
        //   transaction:
        //     The transaction to use for this query.
        //
        //   commandTimeout:
        //     Number of seconds before command execution timeout.
        //
        //
        //   commandType:
        //     Is it a stored proc or a batch?
        //
        // Returns:
        //     The first row mapped to the supplied type, or the default value if no rows are returned.
        //
        //  Exceptions:
        //     All exceptions will be caught and re-thrown to the calling method. Also adds some additional
        //     data to the exception to help out with debugging. The exception data includes the query,
        //     the connection string without the credentials and the parameters.
        // 
        public static async Task<T> QueryFirstOrDefaultAsyncExt<T>(this IDbConnection cnn, string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = null, CommandType? commandType = null)
        {
            try
            {
                // An empty result returns default(T) without an exception, so only real failures
                // reach the catch.
                return await cnn.QueryFirstOrDefaultAsync<T>(sql, param, transaction, commandTimeout, commandType).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // The wrapping matches QueryAsyncExt. Only the message differs, and it names the
                // helper that failed in logs.
                var exception = new Exception("DapperExtensions.QueryFirstOrDefaultAsyncExt query execution failed!", ex);
                AddDetailsToException(exception, sql, param, cnn.ConnectionString);

                throw exception;
            }
        }

        //
        // Summary:
        //     Execute a query asynchronously using .NET 4.5 Task.
        //
        // Parameters:
        //   cnn:
        //     The connection to query on.
        //
        //   sql:
        //     The SQL to execute for this query.
        //
        //   param:
        //     The parameters to use for this query.
        //
        //   transaction:
        //     The transaction to use for this query.
        //
        //   commandTimeout:
        //     Number of seconds before command execution timeout.
        //
        //   commandType:
        //     Is it a stored proc or a batch?
        //
        // Returns:
        //     The first row mapped to the supplied type.
        //
        //  Exceptions:
        //     All exceptions will be caught and re-thrown to the calling method. Also adds some additional
        //     data to the exception to help out with debugging. The exception data includes the query,
        //     the connection string without the credentials and the parameters.
        // 
        public static async Task<T> QueryFirstAsyncExt<T>(this IDbConnection cnn, string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = null, CommandType? commandType = null)
        {
            try
            {
                // Dapper's QueryFirstAsync throws when no rows come back. That error is wrapped
                // here as well, so an empty result arrives with the SQL in Data.
                return await cnn.QueryFirstAsync<T>(sql, param, transaction, commandTimeout, commandType).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                var exception = new Exception("DapperExtensions.QueryFirstAsyncExt query execution failed!", ex);
                AddDetailsToException(exception, sql, param, cnn.ConnectionString);

                throw exception;
            }
        }


        //
        // Summary:
        //     Execute a command asynchronously using .NET 4.5 Task.
        //
        // Parameters:
        //   cnn:
        //     The connection to execute on.
        //
        //   sql:
        //     The SQL to execute.
        //
        //   param:
        //     The parameters to use for this command.
        //
        //   transaction:
        //     The transaction to use for this command.
        //
        //   commandTimeout:
        //     Number of seconds before command execution timeout.
        //
        //   commandType:
        //     Is it a stored proc or a batch?
        //
        // Returns:
        //     A grid reader over the result sets returned by the command.
        public static async Task<SqlMapper.GridReader> QueryMultipleAsyncExt(this IDbConnection cnn, string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = null, CommandType? commandType = null)
        {
            try
            {
                // Only creating the GridReader is guarded. Errors raised later, while the caller
                // reads result sets from it, are not wrapped and carry no extra Data. The caller
                // owns the returned reader and must dispose it.
                return await cnn.QueryMultipleAsync(sql, param, transaction, commandTimeout, commandType).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                var exception = new Exception("DapperExtensions.QueryMultipleAsyncExt query execution failed!", ex);
                AddDetailsToException(exception, sql, param, cnn.ConnectionString);

                throw exception;
            }
        }



        //
        // Summary:
        //     Execute a query asynchronously using .NET 4.5 Task.
        //
        // Parameters:
        //   cnn:
        //     The connection to query on.
        //
        //   sql:
        //     The SQL to execute for this query.
        //
        //   param:
        //     The parameters to use for this query.
        //
        //   transaction:
        //     The transaction to use for this query.
        //
        //   commandTimeout:
        //     Number of seconds before command execution timeout.
        //
        //   commandType:
        //     Is it a stored proc or a batch?
        //
        // Returns:
        //     The single row mapped to the supplied type, or the default value if no rows are returned.
        //
        //  Exceptions:
        //     All exceptions will be caught and re-thrown to the calling method. Also adds some additional
        //     data to the exception to help out with debugging. The exception data includes the query,
        //     the connection string without the credentials and the parameters.
        // 
        public static async Task<T> QuerySingleOrDefaultAsyncExt<T>(this IDbConnection cnn, string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = null, CommandType? commandType = null)
        {
            try
            {
                // Zero rows give default(T). More than one row makes Dapper throw, and that error
                // is wrapped like any other.
                return await cnn.QuerySingleOrDefaultAsync<T>(sql, param, transaction, commandTimeout, commandType).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                var exception = new Exception("DapperExtensions.QuerySingleOrDefaultAsyncExt query execution failed!", ex);
                AddDetailsToException(exception, sql, param, cnn.ConnectionString);

                throw exception;
            }
        }


        //
        // Summary:
        //     Execute a query asynchronously using .NET 4.5 Task.
        //
        // Parameters:
        //   cnn:
        //     The connection to query on.
        //
        //   sql:
        //     The SQL to execute for this query.
        //
        //   param:
        //     The parameters to use for this query.
        //
        //   transaction:
        //     The transaction to use for this query.
        //
        //   commandTimeout:
        //     Number of seconds before command execution timeout.
        //
        //   commandType:
        //     Is it a stored proc or a batch?
        //
        // Returns:
        //     The single row mapped to the supplied type.
        //
        //  Exceptions:
        //     All exceptions will be caught and re-thrown to the calling method. Also adds some additional
        //     data to the exception to help out with debugging. The exception data includes the query,
        //     the connection string without the credentials and the parameters.
        // 
        public static async Task<T> QuerySingleAsyncExt<T>(this IDbConnection cnn, string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = null, CommandType? commandType = null)
        {
            try
            {
                // Dapper throws on zero rows and on more than one row, so both cases arrive here
                // wrapped with the query details.
                return await cnn.QuerySingleAsync<T>(sql, param, transaction, commandTimeout, commandType).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                var exception = new Exception("DapperExtensions.QuerySingleAsyncExt query execution failed!", ex);
                AddDetailsToException(exception, sql, param, cnn.ConnectionString);

                throw exception;
            }
        }



        //
        // Summary:
        //     Execute a command asynchronously using .NET 4.5 Task.
        //
        // Parameters:
        //   cnn:
        //     The connection to execute on.
        //
        //   sql:
        //     The SQL to execute.
        //
        //   param:
        //     The parameters to use for this command.
        //
        //   transaction:
        //     The transaction to use for this command.
        //
        //   commandTimeout:
        //     Number of seconds before command execution timeout.
        //
        //   commandType:
        //     Is it a stored proc or a batch?
        //
        // Returns:
        //     The number of rows affected.
        public static async Task<int> ExecuteAsyncExt(this IDbConnection cnn, string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = null, CommandType? commandType = null)
        {
            try
            {
                // The affected-row count is returned exactly as the provider reports it.
                return await cnn.ExecuteAsync(sql, param, transaction, commandTimeout, commandType).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                var exception = new Exception("DapperExtensions.ExecuteAsyncExt query execution failed!", ex);
                AddDetailsToException(exception, sql, param, cnn.ConnectionString);

                throw exception;
            }
        }


        //this method adds data to the Exception.Data dictionary which can benefit logging and debugging
        private static void AddDetailsToException(Exception ex, string sql, object paramList, string connectionString)
        {
            //add sql query as is (without parameters)
            ex.Data.Add("SqlQuery", sql);

            //add connectionstring (removes the username/passwords)
            connectionString = connectionString.ToLower();
            // The string is already lowercased, so "User ID" or "PASSWORD" in any casing matches,
            // and so do their short forms (uid, user, pwd). -1 means a key is absent.
            var connStringIndex = KeyIndex(connectionString, "user id|uid|user");
            var passwordIndex = KeyIndex(connectionString, "password|pwd");
            // The earlier of the two keys is chosen, so cutting there removes both credentials.
            // Example: "data source=s;user id=u;password=p" has "user id" at 14 and "password" at
            // 24, so connStringIndex stays 14. If only "password" occurs, its index is used.
            if (passwordIndex >= 0 && (connStringIndex < 0 || passwordIndex < connStringIndex))
                connStringIndex = passwordIndex;
            // Remove keeps only the text before the index, which gives "data source=s;" in the
            // example. Any settings listed after the first credential key are dropped too. With
            // neither key present, the whole lowercased string is kept.
            string conString = connStringIndex < 0 ? connectionString : connectionString.Remove(connStringIndex); //hide the login credentials
            // The stored value is the lowercased copy, not the caller's original casing.
            ex.Data.Add("SqlConnectionString", conString);

            //add all the parameter names and values to exception data
            if (paramList is DynamicParameters dynParams)
            {
                // Each named parameter of a DynamicParameters bag becomes its own entry, in the
                // same dictionary as SqlQuery and SqlConnectionString.
                foreach (string param in dynParams.ParameterNames)
                {
                    //Note: I don`t use value in getting the value as you will face exception if its byte[] or other non-readable objects
                    ex.Data.Add(param, dynParams.Get<dynamic>(param)?.ToString());
                }
            }
            else if (paramList is IEnumerable<KeyValuePair<string, object>> pairs)
            {
                // Dapper sends a dictionary's entries as the parameters, so each entry is added.
                foreach (var pair in pairs)
                {
                    ex.Data.Add(pair.Key, pair.Value?.ToString());
                }
            }
            else if (paramList != null)
            {
                //normal param class - get properties and add to dictionary
                var props = paramList.GetType().GetProperties();
                // For an anonymous object or a plain class, every public instance property becomes
                // an entry. For example, new { Id = 5 } adds "Id" with "5".
                foreach (PropertyInfo p in props)
                {
                    // A property whose value is null is stored as a null entry instead of failing
                    // on ToString.
                    ex.Data.Add(p.Name, p.GetValue(paramList)?.ToString());
                }
            }            
        }

        // Where the first of the given keys starts a setting of the connection string, or -1.
        private static int KeyIndex(string connectionString, string keys)
        {
            var match = Regex.Match(connectionString, $@"(?<=^|;)\s*(?:{keys})\s*=");
            return match.Success ? match.Index : -1;
        }
    }
}
