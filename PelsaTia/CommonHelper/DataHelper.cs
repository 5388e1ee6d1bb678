/*
 * Turns ADO.NET DataTables and DataSets into JSON text, built by hand in a StringBuilder.
 * Dataset2Json calls DataTable2Json once for each table and joins the results in a JSON array.
 * Every cell becomes a JSON string, whatever its column type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Web;

namespace PelsaTia.CommonHelper
{
    public static class DataHelper
    {
        /// <summary>
        /// The result is an object with one key, the table name, holding an array of row objects.
        /// Example: table T with one row A=1, B=x gives {"T":[{"A":"1","B":"x"}]}.
        /// </summary>
        public static string DataTable2Json(DataTable dt)
        {
            StringBuilder JsonBuilder = new StringBuilder();
            JsonBuilder.Append("{\"");
            JsonBuilder.Append(dt.TableName.ToString());
            JsonBuilder.Append("\":[");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                JsonBuilder.Append("{");
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    JsonBuilder.Append("\"");
                    JsonBuilder.Append(dt.Columns[j].ColumnName);
                    JsonBuilder.Append("\":\"");
                    // Values are escaped for a JavaScript string, so quotes and backslashes in the
                    // data stay inside the quoted value. DBNull cells become empty strings.
                    JsonBuilder.Append(HttpUtility.JavaScriptStringEncode(dt.Rows[i][j].ToString()));
                    JsonBuilder.Append("\",");
                }
                JsonBuilder.Remove(JsonBuilder.Length - 1, 1);
                JsonBuilder.Append("},");
            }
            // With no rows there is no trailing comma, and removing a character here would eat the
            // opening bracket. An empty table T gives {"T":[]}.
            if (dt.Rows.Count > 0)
                JsonBuilder.Remove(JsonBuilder.Length - 1, 1);
            JsonBuilder.Append("]");
            JsonBuilder.Append("}");
            return JsonBuilder.ToString();
        }

        public static string Dataset2Json(DataSet ds)
        {
            StringBuilder JsonBuilder = new StringBuilder();
            JsonBuilder.Append("[");
            foreach (DataTable dt in ds.Tables)
            {
                // A length above one means a table was already written after the "[", so a
                // separator is needed first. An empty DataSet yields [].
                if (JsonBuilder.Length > 1)
                    JsonBuilder.Append(",");
                JsonBuilder.Append(DataTable2Json(dt));
            }
            JsonBuilder.Append("]");
            return JsonBuilder.ToString();
        }
    }
}
