/*
 * Runs one SQL string against the configured database and returns a table, nothing, or a single
 * value. Each helper opens its own connection, runs one command and disposes both before it
 * returns, so no state is shared between calls.
 */
using System.Data.SqlClient;
using System.Data;
using System.Windows.Forms;

namespace SelnoNia.Util
{
    public static class DBAccess
    {
        private static string connectionString = "Data Source=localhost;Initial Catalog=RealEstate;user=sa;password=<password>;";

        public static DataTable ExecuteDataTable(string sql)
        {
            using (SqlConnection myConnection = new SqlConnection(connectionString))
            using (SqlCommand objCommand = new SqlCommand(sql, myConnection))
            {
                myConnection.Open();
                using (SqlDataReader colreader = objCommand.ExecuteReader())
                {
                    DataTable datatable = new DataTable();
                    // Load reads the reader to its end, so the table is complete before the using
                    // blocks dispose the reader and the connection.
                    datatable.Load(colreader);
                    myConnection.Close();
                    return datatable;
                }
            }
        }

        public static void ExecuteNonQuery(string sql)
        {
            using (SqlConnection myConnection = new SqlConnection(connectionString))
            using (SqlCommand objCommand = new SqlCommand(sql, myConnection))
            {
                myConnection.Open();
                objCommand.ExecuteNonQuery();
            }
        }

        public static object ExecuteScalar(string sql)
        {
            using (SqlConnection myConnection = new SqlConnection(connectionString))
            using (SqlCommand objCommand = new SqlCommand(sql, myConnection))
            {
                myConnection.Open();
                // Returns the first column of the first row, or null when the query yields no
                // rows.
                return objCommand.ExecuteScalar();
            }
        }
    }
}
