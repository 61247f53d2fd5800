/*
 * Backs the user list page. On load it shows the logged-in user's name from the "loginUser"
 * session entry written by the login page. Its buttons search, delete and update user_tb rows
 * using the three text boxes. Search joins each user to its role and writes the results as JSON
 * into the page response, while delete and update report their outcome only through a browser
 * alert. Each handler stops with an alert before any query when its required box is empty.
 */
using backManament_aspnet.Models;
using backManament_aspnet.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace backManament_aspnet.Views
{
    public partial class list : System.Web.UI.Page
    {
        /// <summary>
        /// An empty argument makes DBHelper use the configured connection string.
        /// </summary>
        readonly DBHelper dbHelper = new DBHelper("");
        protected void Page_Load(object sender, EventArgs e)
        {
            //获取session中的值
            UserInfo loginUser = Session["loginUser"] as UserInfo;
            // A request without a logged-in session leaves the label unchanged; the page does not
            // redirect.
            if (loginUser != null)
            {
                lblName.Text = loginUser.Name;
            }
        }

        protected void TextBox1_TextChanged(object sender, EventArgs e)
        {

        }

        protected void Button2_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// 查询用户信息
        /// </summary>
        protected void user_search(object sender, EventArgs e)
        {
            DataResult<List<UserInfo>> dataResult = new DataResult<List<UserInfo>>();
            dataResult.Data = new List<UserInfo>();
            try
            {
                // At least one of account, name or tel must be filled. The early return also skips
                // the JSON write at the end, so an empty search sends only the alert.
                if (string.IsNullOrEmpty(text_account.Text) && string.IsNullOrEmpty(text_name.Text) && string.IsNullOrEmpty(text_tel.Text))
                {
                    ShowMessage.Alert("输入不能为空");
                    return;
                }

                //构建sql
                string sqlText = string.Format($"select * from user_tb u,role_tb r where u.u_role=r.r_id");
                Dictionary<string, Object> parameters = new Dictionary<string, Object>();

                // The join condition already supplies the WHERE clause, so each filled box appends
                // " and ... LIKE" with its text wrapped in %. Example: account "ab" and tel "138"
                // give "... where u.u_role=r.r_id and u_account LIKE @account and u_tel LIKE
                // @tel", bound to "%ab%" and "%138%". Because the join is an inner join, users
                // whose u_role has no role row never appear.
                if (!string.IsNullOrEmpty(text_account.Text))
                {
                    sqlText += string.Format($" and u_account LIKE @account");
                    parameters.Add("@account", "%" + text_account.Text + "%");
                }
                if (!string.IsNullOrEmpty(text_name.Text))
                {
                    sqlText += string.Format($" and u_name LIKE @name");
                    parameters.Add("@name", "%" + text_name.Text + "%");
                }
                if (!string.IsNullOrEmpty(text_tel.Text))
                {
                    sqlText += string.Format($" and u_tel LIKE @tel");
                    parameters.Add("@tel", "%" + text_tel.Text + "%");
                }


                DataTable dt = dbHelper.ExecuteTable(sqlText, parameters, System.Data.CommandType.Text);

                // Each joined row yields a UserInfo with a nested UserRole built from the r_
                // columns; u_pwd is not copied.
                foreach (DataRow dr in dt.Rows)
                {
                    UserRole userRole = new UserRole()
                    {
                        Id = dr["r_id"].ToString(),
                        Name = dr["r_name"].ToString()
                    };

                    UserInfo userInfo = new UserInfo()
                    {
                        Account = dr["u_account"].ToString(),
                        Name = dr["u_name"].ToString(),
                        Tel = dr["u_tel"].ToString(),
                        Email = dr["u_email"].ToString(),
                        HeadImage = dr["u_image"].ToString(),
                        Role = userRole
                    };

                    dataResult.Data.Add(userInfo);
                }
                ShowMessage.Alert("查询成功");

            }
            catch (Exception ex)
            {
                dataResult.Message = ex.Message;
                dataResult.Data = null;
                dataResult.Result = false;
                ShowMessage.Alert($"登录请求报错");
            }
            // Runs after both success and failure and writes the serialized DataResult into the
            // response next to the alert script. On failure, Data is null and Message holds the
            // exception text.
            Response.Write(JsonConvert.SerializeObject(dataResult));

        }

        protected void Delete_Click(object sender, EventArgs e)
        {
            DataResult<string> dataResult = new DataResult<string>();
            try
            {
                // Deletion keys only on the account box; name and tel play no part here.
                if (string.IsNullOrEmpty(text_account.Text))
                {
                    ShowMessage.Alert("输入不能为空");
                    return;
                }

                //构建sql
                string sqlText = string.Format($"delete from [User_DB].[dbo].[user_tb] where u_account=@account");
                Dictionary<string, Object> parameters = new Dictionary<string, Object>();
                parameters.Add("@account", text_account.Text);

                // Execute is false when no row has that account, so an unknown account is reported
                // as "删除失败" rather than as an error.
                bool result = dbHelper.Execute(sqlText, parameters, System.Data.CommandType.Text);

                if (!result)
                {
                    dataResult.Message = "删除失败";
                }
                else
                {
                    dataResult.Message = "删除成功";
                }

            }
            catch (Exception ex)
            {
                dataResult.Message = ex.Message;
                dataResult.Data = null;
                dataResult.Result = false;
            }
            ShowMessage.Alert(dataResult.Message);
        }

        protected void Update_Click(object sender, EventArgs e)
        {
            DataResult<string> dataResult = new DataResult<string>();
            try
            {
                if (string.IsNullOrEmpty(text_account.Text))
                {
                    ShowMessage.Alert("输入不能为空");
                    return;
                }

                //构建sql
                string sqlText = string.Format($"update [User_DB].[dbo].[user_tb] set u_name=@name,u_tel=@tel where u_account=@account");
                // Name and tel are written exactly as typed, so an empty box sets that column to
                // an empty string; only the account box is required.
                Dictionary<string, Object> parameters = new Dictionary<string, Object>();
                parameters.Add("@account", text_account.Text);
                parameters.Add("@name", text_name.Text);
                parameters.Add("@tel", text_tel.Text);

                bool result = dbHelper.Execute(sqlText, parameters, System.Data.CommandType.Text);

                // A false result means no row had the given account.
                dataResult.Message = result ? "更改成功" : "更改失败";
            }
            catch (Exception ex)
            {
                dataResult.Message = ex.Message;
                dataResult.Data = null;
                dataResult.Result = false;
            }
            ShowMessage.Alert(dataResult.Message);
        }
    }
}
