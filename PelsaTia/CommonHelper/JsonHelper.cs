/*
 * Turns ADO.NET DataTable and DataSet contents into JSON text by building the string by hand with
 * a StringBuilder, without a serializer. Each row becomes an object whose keys are the column
 * names. Every value is a quoted string: each cell goes through ToString and then
 * JavaScriptStringEncode, so numbers, booleans and DBNull all come out as strings, and DBNull
 * becomes an empty string. The DataSet overload repeats the DataTable logic for each table and
 * wraps the resulting row arrays in one outer array.
 */
using System.Data;
using System.Text;
using System.Web;

namespace PelsaTia.CommonHelper
{
    /// <summary>
    /// Stateless helper: both overloads are static and share no fields.
    /// </summary>
    public class JsonHelper
    {
        /// <summary>
        /// convert DataTable to Json format item
        /// </summary>
        /// <param name="dt"></param>
        /// <returns>json string seperated by []</returns>
        public static string CreateJsonParameters(DataTable dt)
        {
            //build json string
            StringBuilder jsonString = new StringBuilder();
            // A null table, or one with no rows, yields null rather than "[]", so callers must
            // check the result for null before using it.
            if (dt != null && dt.Rows.Count > 0)
            {
                //contructing json string
                jsonString.Append("[ ");
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    jsonString.Append("{ ");
                    // Example: columns Id and Name with the row (5, a"b) produce {
                    // "Id":"5","Name":"a\"b"} followed by a space, with the inner quote escaped by
                    // JavaScriptStringEncode.
                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
                        // A comma follows every column but the last, so the object has no trailing
                        // comma; a table with zero columns gives "{ } " for each row.
                        if (j < dt.Columns.Count - 1)
                        {
                            jsonString.Append("\"" + dt.Columns[j].ColumnName.ToString() + "\":" + "\"" + HttpUtility.JavaScriptStringEncode(dt.Rows[i][j].ToString()) + "\",");
                        }
                        else if (j == dt.Columns.Count - 1)
                        {
                            jsonString.Append("\"" + dt.Columns[j].ColumnName.ToString() + "\":" + "\"" + HttpUtility.JavaScriptStringEncode(dt.Rows[i][j].ToString()) + "\"");
                        }
                    }
                    // Rows are likewise separated by ", " except after the last row, which keeps
                    // the array free of a trailing comma.
                    if (i == dt.Rows.Count - 1)
                    {
                        jsonString.Append("} ");
                    }
                    else
                    {
                        jsonString.Append("}, ");
                    }
                }
                jsonString.Append("]");
                return jsonString.ToString();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// convert DataSet to Json format item
        /// </summary>
        /// <param name="ds"></param>
        /// <returns>json array of the non-empty tables' [] sets</returns>
        public static string CreateJsonParameters(DataSet ds)
        {
            // Unlike the DataTable overload, this one does not return null for empty data: a set
            // whose tables all have no rows yields "[]".
            StringBuilder jsonString = new StringBuilder();
            // Counts only the tables actually written, so a comma goes before the second and later
            // non-empty tables and empty tables leave no stray commas. Example: an empty first
            // table followed by a one-row table {A=1} gives [[ { "A":"1"} ]].
            int writtenTableCount = 0;
            jsonString.Append("[");
            foreach (DataTable dt in ds.Tables)
            {
                // Empty tables add nothing to the output, so an array's position in the result
                // does not tell which table index it came from.
                if (dt != null && dt.Rows.Count > 0)
                {
                    //contructing json string
                    if (writtenTableCount > 0)
                        jsonString.Append(",");
                    jsonString.Append("[ ");
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        jsonString.Append("{ ");
                        for (int j = 0; j < dt.Columns.Count; j++)
                        {
                            if (j < dt.Columns.Count - 1)
                            {
                                jsonString.Append("\"" + dt.Columns[j].ColumnName.ToString() + "\":" + "\"" + HttpUtility.JavaScriptStringEncode(dt.Rows[i][j].ToString()) + "\",");
                            }
                            else if (j == dt.Columns.Count - 1)
                            {
                                jsonString.Append("\"" + dt.Columns[j].ColumnName.ToString() + "\":" + "\"" + HttpUtility.JavaScriptStringEncode(dt.Rows[i][j].ToString()) + "\"");
                            }
                        }
                        if (i == dt.Rows.Count - 1)
                        {
                            jsonString.Append("} ");
                        }
                        else
                        {
                            jsonString.Append("}, ");
                        }
                    }
                    jsonString.Append("]");
                    writtenTableCount++;
                }
                else
                {
                    jsonString.Append("");
                }
            }
            jsonString.Append("]");
            return jsonString.ToString();
        }

    }
}
