using System.Diagnostics;
using System.Security.Permissions;
using BelbeVia.Data;

namespace BelbeVia
{
    public class DatabaseUtil
    {
        [DebuggerStepThrough]
        public static bool IsDatabaseFile(string dbFilePath, IDatabaseInterfaceFactory databaseFactory)
        {
            // A fresh interface is obtained from the factory on each call.
            var dbInterface = databaseFactory.GetDatabaseInterface();
            return dbInterface.IsDatabaseFile(dbFilePath);
        }

        /// <summary>
        /// this function check whether the given database file is upto date with respect
        /// to the current installed version of the Responder's database 
        /// </summary>
        /// <param name="dbFilePath"></param>
        /// <returns></returns>
        [DebuggerStepThrough]
        public static bool IsUpgradeRequired(string dbFilePath, IDatabaseInterfaceFactory databaseFactory)
        {
            // Whether an upgrade is needed is decided entirely by the database interface that the
            // factory supplies.
            var dbInterface = databaseFactory.GetDatabaseInterface();
            return dbInterface.IsUpgradeRequired(dbFilePath);
        }
    }
}
