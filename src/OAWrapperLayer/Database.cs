/*
 * The audit database: SQLite through Microsoft.Data.Sqlite. The connection string comes from the
 * environment variable SAMS_DB (default "Data Source=sams.db"); src/Schema.sql creates its tables.
 */
using System;
using System.Data;
using Microsoft.Data.Sqlite;
using WelnoRel.SAMS.UDT;

namespace WelnoRel.SAMS.OAWrapperLayer
{
    internal static class Database
    {
        public static string psConnectionString
        {
            get { return Environment.GetEnvironmentVariable("SAMS_DB") ?? "Data Source=sams.db"; }
        }

        /// <summary>
        /// Runs a query and returns its rows in DataTable with RetVal 2000, or RetVal -1 and the
        /// error's message.
        /// </summary>
        public static UDTResult Query(string sQuery, params SqliteParameter[] oParameters)
        {
            UDTResult oUDTResult = new UDTResult();
            try
            {
                using (SqliteConnection oConnection = new SqliteConnection(psConnectionString))
                {
                    oConnection.Open();
                    using (SqliteCommand oCommand = new SqliteCommand(sQuery, oConnection))
                    {
                        oCommand.Parameters.AddRange(oParameters);
                        using (SqliteDataReader oReader = oCommand.ExecuteReader())
                        {
                            oUDTResult.DataTable = new DataTable();
                            oUDTResult.DataTable.Load(oReader);
                        }
                    }
                }
                oUDTResult.RetVal = 2000;
            }
            catch (Exception exc)
            {
                oUDTResult.RetVal = -1;
                oUDTResult.Message = exc.Message;
                oUDTResult.Source = "Query: " + sQuery;
                oUDTResult.WriteError();
            }
            return oUDTResult;
        }
    }

    public class Vulnerability
    {
        /// <summary>
        /// The vulnerability checks of an audit profile: VCVLSTRG, the identification string, and
        /// TXVLVRSN, the affected versions.
        /// </summary>
        public UDTResult GetAuditProfileVulnerabilityList(int iProfileID, int iCategoryID)
        {
            return Database.Query("SELECT VCVLSTRG, TXVLVRSN FROM AuditProfileVulnerability WHERE NMAUPRID = $profile AND NMVLCTID = $category",
                new SqliteParameter("$profile", iProfileID), new SqliteParameter("$category", iCategoryID));
        }
    }

    public class AuditT
    {
        /// <summary>
        /// Runs the caller's ACL script query as it is.
        /// </summary>
        public UDTResult getACLScriptData(string sQuery)
        {
            return Database.Query(sQuery);
        }
    }
}
