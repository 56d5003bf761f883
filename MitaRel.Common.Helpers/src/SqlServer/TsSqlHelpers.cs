/*
 * Opens a SQL Server connection from a connection string to test it and to read one server fact:
 * the major version number, or whether the login holds the sysadmin role. Both methods follow the
 * same pattern. The return value only says whether the connection opened, and an exception from
 * opening is passed back through the out parameter instead of being thrown. A failing query is
 * ignored and leaves the out value at 0 or false, and the connection is closed in finally whenever
 * it was created.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace MitaRel.Common.Helpers.SqlServer
{
    public class TsSqlHelpers
    {

        public static bool GetServerMajorVersion(string connStr, out int majorVersion, out Exception exception)
        {
            majorVersion = 0;
            exception = null;

            bool connectionSucceeded = false;

            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(connStr);

                conn.Open();

                connectionSucceeded = (conn.State == ConnectionState.Open);
 
                if (connectionSucceeded)
                {
                    try
                    {
                        SqlCommand cmd = conn.CreateCommand();
                        cmd.CommandType = System.Data.CommandType.Text;
                        // Takes the ProductVersion text up to its first dot and casts it to int,
                        // so a version beginning "15." gives 15.
                        cmd.CommandText = @"
SELECT CAST(LEFT(
	CAST(SERVERPROPERTY('ProductVersion') AS NVARCHAR(128)), 
	CHARINDEX (N'.', CAST(SERVERPROPERTY('ProductVersion') AS NVARCHAR(128))) - 1
	) AS INT) AS MAJOR_VERSION
";
                        cmd.ExecuteScalar();

                        // The query casts to INT, so ExecuteScalar returns a boxed int and the
                        // unboxing cast matches.
                        majorVersion = (int)cmd.ExecuteScalar();
                    }
                    catch { }
                }
            }
            catch (Exception exc)
            {
                exception = exc;
            }

            finally
            {
                if (conn != null)
                {
                    try { conn.Close(); } catch { }
                }
            }
            // True even when the version query failed, in which case majorVersion is 0.
            return connectionSucceeded;
        }

        public static bool TestConnection(string connStr, out bool isAdmin, out Exception exception)
        {
            isAdmin = false;
            exception = null;

           bool connectionSucceeded = false;

            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(connStr);

                conn.Open();

                connectionSucceeded = (conn.State == ConnectionState.Open);

                if (connectionSucceeded)
                {
                    try
                    {
                        SqlCommand cmd = conn.CreateCommand();
                        cmd.CommandType = System.Data.CommandType.Text;
                        // IS_SRVROLEMEMBER returns 1 for a member, 0 for a non-member and NULL
                        // when it cannot tell; NULL comes back as DBNull, the cast throws, and
                        // isAdmin stays false.
                        cmd.CommandText = "SELECT IS_SRVROLEMEMBER('sysadmin')";
                        cmd.ExecuteScalar();

                        isAdmin = 1 == (int)cmd.ExecuteScalar();

                    }
                    catch { }
                }
            }
            catch (Exception exc)
            {
                exception = exc;
            }

            finally
            {
                if (conn != null)
                {
                    try { conn.Close(); } catch { }
                }
            }
            return connectionSucceeded;
        }


    }
}
