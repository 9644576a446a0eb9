/*
 * Checks DBAccess end to end against a live database: statements build and fill a Listing table,
 * ExecuteScalar and ExecuteDataTable read it back, and a bad query must surface as a SqlException.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SelnoNia.Util;
using Xunit;

namespace SelnoNia.Tests
{
    // Runs against stubs/sqlserver.py, which tests/run starts.
    public class DBAccessTests
    {
        [Fact]
        public void RunsStatementsAndReadsTheirRowsBack()
        {
            // Dropping the table first lets the test run again on a database that still holds it.
            DBAccess.ExecuteNonQuery("DROP TABLE IF EXISTS Listing");
            DBAccess.ExecuteNonQuery("CREATE TABLE Listing (Mlsid VARCHAR(20), Price REAL, Beds INT, State VARCHAR(2))");
            DBAccess.ExecuteNonQuery("INSERT INTO Listing VALUES ('1234567', 250000.5, 3, 'IL')");
            DBAccess.ExecuteNonQuery("INSERT INTO Listing VALUES ('7654321', 99000.25, 2, NULL)");
            Assert.Equal(2L, Convert.ToInt64(DBAccess.ExecuteScalar("SELECT COUNT(*) FROM Listing")));

            DataTable table = DBAccess.ExecuteDataTable("SELECT Mlsid, Price, Beds, State FROM Listing ORDER BY Mlsid");
            Assert.Equal(2, table.Rows.Count);
            // Beds is declared INT but is expected back as a long (3L), and Price as a double.
            Assert.Equal(new object[] { "1234567", 250000.5, 3L, "IL" }, table.Rows[0].ItemArray);
            Assert.Equal(DBNull.Value, table.Rows[1]["State"]);

            // A query that matches no rows must give null from ExecuteScalar, not DBNull.Value.
            Assert.Null(DBAccess.ExecuteScalar("SELECT Mlsid FROM Listing WHERE Beds > 5"));
            SqlException error = Assert.Throws<SqlException>(() => DBAccess.ExecuteDataTable("SELECT * FROM NoSuchTable"));
            Assert.Contains("no such table", error.Message);
        }
    }
}
