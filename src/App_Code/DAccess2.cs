using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

/// <summary>
/// Data access for the site, on the database that the "ConnectionString" of Web.config names.
/// The type is a CommandType by name, such as "Text".
/// </summary>
public class DAccess2
{
    SqlCommand Command(SqlConnection con, string sql, string type)
    {
        SqlCommand cmd = new SqlCommand(sql, con);
        cmd.CommandType = (CommandType)Enum.Parse(typeof(CommandType), type);
        return cmd;
    }

    SqlConnection Connection()
    {
        return new SqlConnection(ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString);
    }

    /// <summary>
    /// Runs the batch with the given @ parameters and returns every result set it gives.
    /// </summary>
    public DataSet select_method(string sql, Hashtable parameters, string type)
    {
        DataSet ds = new DataSet();
        using (SqlConnection con = Connection())
        {
            SqlCommand cmd = Command(con, sql, type);
            foreach (DictionaryEntry p in parameters)
            {
                cmd.Parameters.AddWithValue(Convert.ToString(p.Key), p.Value);
            }
            new SqlDataAdapter(cmd).Fill(ds);
        }
        return ds;
    }

    public DataSet select_method_wo_parameter(string sql, string type)
    {
        return select_method(sql, new Hashtable(), type);
    }

    /// <summary>
    /// The first column of the first row, or "" when there is no row.
    /// </summary>
    public string GetFunction(string sql)
    {
        DataSet ds = select_method_wo_parameter(sql, "Text");
        return ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 ? Convert.ToString(ds.Tables[0].Rows[0][0]) : "";
    }

    /// <summary>
    /// Runs the batch and returns the rows it affected.
    /// </summary>
    public int update_method_wo_parameter(string sql, string type)
    {
        using (SqlConnection con = Connection())
        {
            con.Open();
            return Command(con, sql, type).ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Records the sign-out time of the entry that sign-in made.
    /// </summary>
    public void userTimeOut(string entryCode)
    {
        Hashtable p = new Hashtable();
        p.Add("@entry", entryCode);
        select_method("update UserEntry set Logout_Time=CURRENT_TIMESTAMP where Entry_Code=@entry", p, "Text");
    }
}
