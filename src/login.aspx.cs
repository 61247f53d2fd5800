/*
 * Handles the login form. After checking that both boxes are filled, it looks up the user joined
 * with its role by account and password. A match is stored as a UserInfo in session under
 * "loginUser", and the browser is sent to the list page, which reads that entry. Every outcome,
 * including a database error, is reported with a browser alert.
 */
using backManament_aspnet.Models;
using backManament_aspnet.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace backManament_aspnet
{
    public partial class login : System.Web.UI.Page
    {
        readonly DBHelper dbHelper = new DBHelper("");

        protected void Page_Load(object sender, EventArgs e)
        {

        }

        protected void btnLogin_Click(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(txtAccount.Text))
                {
                    ShowMessage.Alert("账号不能为空");
                    return;
                }

                if (string.IsNullOrEmpty(txtPassword.Text))
                {
                    ShowMessage.Alert("密码不能为空");
                    return;
                }

                // Because of the inner join, a user whose u_role has no role row cannot log in
                // even with a correct account and password.
                string sqlText = string.Format($"select * from user_tb u,role_tb r where u.u_role=r.r_id and u.u_account=@account and u.u_pwd=@pwd");

                Dictionary<string, Object> parameters = new Dictionary<string, Object>();
                parameters.Add("@account", txtAccount.Text);
                parameters.Add("@pwd", txtPassword.Text);

                // ExecuteReader returns the first matching row or null; null is the only signal
                // for a wrong account or password.
                DataRow dr = dbHelper.ExecuteReader(sqlText, parameters, System.Data.CommandType.Text);

                if (dr != null)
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
                    HttpContext.Current.Session["loginUser"] = userInfo;

                    // The alert and the navigation share one script, so the navigation follows the
                    // alert. The relative URL resolves against the login page's own location.
                    ShowMessage.AlertJump($"登录成功", "Views/list.aspx");

                }
                else
                {
                    ShowMessage.Alert($"登录失败");
                    
                }
            }
            catch (Exception ex)
            {
                ShowMessage.Alert($"登录请求报错");
            }

        }
    }
}
