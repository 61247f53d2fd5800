/*
 * Runs SQL Server commands for the controllers and pages. Every query opens its own connection
 * from the given or configured connection string, binds the dictionary entries as named parameters
 * and closes everything before returning. Execute reports whether any row changed, ExecuteTable
 * returns the first result set, ExecuteReader narrows that to its first row, and ExecuteOfValue
 * returns a single scalar. Errors are rethrown to the caller, which the controllers and pages
 * catch.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace backManament_aspnet.Utilities
{
    public class DBHelper
    {
        private string connStr = "";

        /// <summary>
        /// 构造函数
        /// </summary>
        public DBHelper(string connStr = "")
        {
            // An empty or omitted argument makes new DBHelper() and new DBHelper("") both connect
            // with the configured string.
            this.connStr = connStr;
            //如果参数为空，默认使用web.config中的连接字符串
            if (string.IsNullOrEmpty(this.connStr))
            {
                this.connStr = System.Configuration.ConfigurationManager.ConnectionStrings["connString"].ConnectionString ?? string.Empty;
            }
        }

        /// <summary>
        /// 执行增删改方法 - 就不需要二次封装
        /// </summary>
        public bool Execute(string sqlText, Dictionary<string, object> parameters = null, CommandType type = CommandType.Text)
        {
            bool result = true;
            SqlConnection conn = null;
            SqlCommand command = null;

            try
            {
                using (conn = new SqlConnection(this.connStr))
                {
                    conn.Open();
                    using (command = new SqlCommand(sqlText, conn))
                    {
                        command.CommandType = type;

                        if (parameters != null)
                        {
                            foreach (string key in parameters.Keys)
                            {
                                // AddWithValue infers each SQL type from the .NET value. Keys must
                                // carry the same @ names used in the SQL text or the procedure's
                                // parameters.
                                command.Parameters.AddWithValue(key, parameters[key]);
                            }
                        }
                        // ExecuteNonQuery returns the affected row count, so true means at least
                        // one row changed. A statement that matches nothing returns false rather
                        // than throwing.
                        result = command.ExecuteNonQuery() > 0;
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                Dispose(conn, command);
            }
            return result;
        }

        public DataRow ExecuteReader(string sqlText, Dictionary<string, object> parameters = null, CommandType type = CommandType.Text)
        {
            DataRow dr = null;
            // Reuses ExecuteTable and returns only its first row, or null when the query matches
            // nothing; the login page treats null as no matching user.
            DataTable dt = this.ExecuteTable(sqlText, parameters, type);

            if (dt !=  null && dt.Rows.Count > 0)
            {
                dr = dt.Rows[0];
            }

            return dr;
        }

        public DataTable ExecuteTable(string sqlText, Dictionary<string, object> parameters = null, CommandType type = CommandType.Text)
        {
            DataTable dt = null;
            SqlConnection conn = null;
            SqlCommand command = null;

            try
            {
                using (conn = new SqlConnection(this.connStr))
                {
                    conn.Open();
                    using (command = new SqlCommand(sqlText, conn))
                    {
                        command.CommandType = type;

                        if (parameters != null)
                        {
                            foreach (string key in parameters.Keys)
                            {
                                command.Parameters.AddWithValue(key, parameters[key]);
                            }
                        }

                        SqlDataAdapter sda = new SqlDataAdapter(command);
                        DataSet ds = new DataSet();
                        // Fill creates one table per result set. Only the first is returned, so
                        // any later SELECT results from a procedure are dropped.
                        sda.Fill(ds);

                        dt = ds.Tables[0];
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                Dispose(conn, command);
            }
            return dt;
        }

        public Object ExecuteOfValue(string sqlText, Dictionary<string, object> parameters = null, CommandType type = CommandType.Text)
        {
            Object result = null;
            SqlConnection conn = null;
            SqlCommand command = null;

            try
            {
                using (conn = new SqlConnection(this.connStr))
                {
                    conn.Open();
                    using (command = new SqlCommand(sqlText, conn))
                    {
                        command.CommandType = type;

                        if (parameters != null)
                        {
                            foreach (string key in parameters.Keys)
                            {
                                command.Parameters.AddWithValue(key, parameters[key]);
                            }
                        }
                        // ExecuteScalar yields the first column of the first row, or null when no
                        // row comes back; callers read it as a status string.
                        result = command.ExecuteScalar();
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                Dispose(conn, command);
            }
            return result;
        }

        /// <summary>
        /// Called from every finally block, so the connection and command are closed even when the
        /// command throws.
        /// </summary>
        private void Dispose(SqlConnection conn = null, SqlCommand command = null)
        {
            if (conn != null)
            {
                conn.Close();
                conn.Dispose();
            }
            if (command != null)
            {
                command.Dispose();
            }
        }
    }
}
