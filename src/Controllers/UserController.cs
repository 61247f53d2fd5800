/*
 * Exposes user account operations as MVC actions: registration, filtered listing, login, a
 * credential check, profile update, password change and deletion, each answering with a DataResult
 * serialized through JsonNetResult. Every action has the same shape: optional required-field
 * checks, a parameter dictionary keyed by SQL parameter names, one call on the shared DBHelper
 * (inline SQL or a stored procedure), and translation of the outcome into Message and Result.
 * Stored-procedure actions branch on the text the procedure returns, while query actions map
 * user_tb rows joined to role_tb into UserInfo with a nested UserRole. Exceptions are caught per
 * action and reported through Message with Data cleared.
 */
using backManament_aspnet.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace backManament_aspnet.Controllers
{
    public class UserController : Controller
    {
        /// <summary>
        /// One helper is created with each controller instance and is used by every action below;
        /// the actions keep no other state between calls.
        /// </summary>
        private readonly Utilities.DBHelper dbHelper = new Utilities.DBHelper("");
        /// <summary>
        /// ActionName makes the URL segment "register" instead of the method name, and the verb
        /// list admits GET, POST and OPTIONS alike, so arguments can come from the query string or
        /// the form body. When omitted, headImg becomes empty and role becomes 2.
        /// </summary>
        [ActionName("register"), AcceptVerbs("GET", "POST", "OPTIONS")]
        public ActionResult AddNewUser(string account, string name, string tel, string email, string password,string headImg="",int role=2)
        {
            // The early returns below set only Message, so Result and Data keep whatever values a
            // new DataResult starts with.
            DataResult<string> res = new DataResult<string>();
            try
            {
                // Checks run in the order account, name, tel, email, password; the first null or
                // empty field picks the message, and no database call is made.
                if (string.IsNullOrEmpty(account))
                {
                    res.Message = "注册新用户失败，账号不能为空";
                    return new Utilities.JsonNetResult
                    {
                        Data = res
                    };
                }
                if (string.IsNullOrEmpty(name))
                {
                    res.Message = "注册新用户失败，昵称不能为空";
                    return new Utilities.JsonNetResult
                    {
                        Data = res
                    };
                }
                if (string.IsNullOrEmpty(tel))
                {
                    res.Message = "注册新用户失败，手机号不能为空";
                    return new Utilities.JsonNetResult
                    {
                        Data = res
                    };
                }
                if (string.IsNullOrEmpty(email))
                {
                    res.Message = "注册新用户失败，邮箱不能为空";
                    return new Utilities.JsonNetResult
                    {
                        Data = res
                    };
                }
                if (string.IsNullOrEmpty(password))
                {
                    res.Message = "注册新用户失败，密码不能为空";
                    return new Utilities.JsonNetResult
                    {
                        Data = res
                    };
                }
                // Keys carry the "@" prefix and are bound by name to the parameters of
                // registerUser_proc.
                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add("@account", account);
                param.Add("@name", name);
                param.Add("@tel", tel);
                param.Add("@email", email);
                param.Add("@pwd", password);
                param.Add("@image", headImg);
                param.Add("@role", role);
                // ExecuteOfValue returns the single value the procedure produces; its text is
                // compared exactly, case included, against the known status strings.
                object result = dbHelper.ExecuteOfValue("registerUser_proc", param, CommandType.StoredProcedure);
                string resultStr = result.ToString() ?? string.Empty;
                // Any status other than "already-exist" or "success" falls through to the generic
                // failure branch.
                if (resultStr == "already-exist")
                {
                    res.Message = $"注册新用户失败，已经存在账号为{account}的用户";
                    res.Result = false;
                }
                else if (resultStr == "success")
                {
                    res.Message = $"注册新用户成功";
                }
                else
                {
                    res.Message = $"注册新用户失败";
                    res.Result = false;
                }                
            }
            catch (Exception e)
            {
                // Exceptions from the helper or from reading its result become a failure response
                // carrying the exception text instead of propagating out of the action.
                res.Message = e.Message;
                res.Data = null;
                res.Result = false;
            }
            return new Utilities.JsonNetResult
            {
                Data = res
            };
        }
        /// <summary>
        /// All three filters are optional; each one given is a substring match, and giving none
        /// lists every user that has a matching role.
        /// </summary>
        [ActionName("user-list"), AcceptVerbs("GET", "POST", "OPTIONS")]
        public ActionResult GetUserList(string account, string name, string tel)
        {
            DataResult<List<UserInfo>> res = new DataResult<List<UserInfo>>();
            // Data starts as an empty list, so a query with no matching rows returns an empty
            // array; only the catch below sets it to null.
            res.Data = new List<UserInfo>();
            try
            {
                // The comma join on u.u_role=r.r_id keeps only users whose role id has a row in
                // role_tb; each filter below is ANDed onto this condition.
                string sql = $"select * from user_tb u,role_tb r where u.u_role=r.r_id";
                Dictionary<string, object> param = new Dictionary<string, object>();
                if (!string.IsNullOrEmpty(account))
                {
                    // The value is wrapped in % on both sides, so account "ab" becomes "%ab%" and
                    // matches "abc", "xab" or "ab".
                    sql += " and u_account LIKE @account";
                    param.Add("@account", $"%{account}%");
                }
                if (!string.IsNullOrEmpty(name))
                {
                    sql += " and u_name LIKE @name";
                    param.Add("@name", $"%{name}%");
                }
                if (!string.IsNullOrEmpty(tel))
                {
                    sql += " and u_tel LIKE @tel";
                    param.Add("@tel", $"%{tel}%");
                }
                // When no filter was added, null is passed instead of the empty dictionary.
                DataTable dataTable = dbHelper.ExecuteTable(sql, param.Count > 0 ? param : null, CommandType.Text);
                foreach (DataRow row in dataTable.Rows)
                {
                    // Columns are read by name from select *, so a renamed column in either table
                    // makes the DataRow indexer throw, which the catch reports as the message.
                    UserRole role = new UserRole
                    {
                        Id = row["r_id"].ToString(),
                        Name = row["r_name"].ToString()
                    };
                    UserInfo user = new UserInfo
                    {
                        Account = row["u_account"].ToString(),
                        Name = row["u_name"].ToString(),
                        Tel = row["u_tel"].ToString(),
                        Email = row["u_email"].ToString(),
                        HeadImage = row["u_image"].ToString(),
                        Role = role
                    };
                    res.Data.Add(user);                  
                }
                res.Message = "查询成功";
            }
            catch (Exception e)
            {
                res.Message = e.Message;
                res.Data = null;
                res.Result = false;
            }
            return new Utilities.JsonNetResult
            {
                Data = res
            };
        }
        /// <summary>
        /// Both fields are required; on success the matched user, with role, is returned in Data.
        /// </summary>
        [ActionName("login"), AcceptVerbs("GET", "POST", "OPTIONS")]
        public ActionResult LoginIn(string account, string password)
        {
            DataResult<UserInfo> res = new DataResult<UserInfo>();
            try
            {
                if (string.IsNullOrEmpty(account))
                {
                    res.Message = "登录失败，账号不能为空";
                    return new Utilities.JsonNetResult
                    {
                        Data = res
                    };
                }
                if (string.IsNullOrEmpty(password))
                {
                    res.Message = "登录失败，密码不能为空";
                    return new Utilities.JsonNetResult
                    {
                        Data = res
                    };
                }
                // The account and password must both equal a stored row as sent in the request;
                // the role join also applies, so a user without a role row cannot log in.
                string sql = $"select * from user_tb u,role_tb r where u.u_role=r.r_id and u.u_account=@account and u.u_pwd=@pwd";
                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add("@account", account);
                param.Add("@pwd", password);
                // ExecuteReader yields one DataRow or null; null is the only login-failure case
                // apart from exceptions.
                DataRow row = dbHelper.ExecuteReader(sql, param, CommandType.Text);                
                if (row!=null)
                {
                    UserRole role = new UserRole
                    {
                        Id = row["r_id"].ToString(),
                        Name = row["r_name"].ToString()
                    };
                    // The mapped user holds account, name, tel, email, image and role, but the
                    // password column is not copied into the response.
                    res.Data= new UserInfo
                    {
                        Account = row["u_account"].ToString(),
                        Name = row["u_name"].ToString(),
                        Tel = row["u_tel"].ToString(),
                        Email = row["u_email"].ToString(),
                        HeadImage = row["u_image"].ToString(),
                        Role = role
                    };
                    res.Message = "登录成功";
                }
                else
                {
                    res.Message = "登录失败";
                    res.Result = false;
                }
            }
            catch (Exception e)
            {
                res.Message = e.Message;
                res.Data = null;
                res.Result = false;
            }
            return new Utilities.JsonNetResult
            {
                Data = res
            };
        }
        /// <summary>
        /// No argument is checked here; every value, null included, goes straight to
        /// updateUser_proc, and role defaults to 1, unlike registration's 2.
        /// </summary>
        [ActionName("update-user"), AcceptVerbs("GET", "POST", "OPTIONS")]
        public ActionResult UpdateUser(string account, string name, string tel, string email, string password, string headImg, int role = 1)
        {
            DataResult<string> res = new DataResult<string>();
            try
            {
                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add("@account", account);
                param.Add("@name", name);
                param.Add("@tel", tel);
                param.Add("@email", email);
                param.Add("@pwd", password);
                param.Add("@image", headImg);
                param.Add("@role", role);
                // Like registration, the procedure's returned text picks the branch, but the "not
                // found" status here is "User-does-not-exist", with that exact casing.
                object result = dbHelper.ExecuteOfValue("updateUser_proc", param, CommandType.StoredProcedure);
                string resultStr = result.ToString() ?? string.Empty;
                if (resultStr == "User-does-not-exist")
                {
                    res.Message = $"更改用户信息失败，不存在账号为{account}的用户";
                    res.Result = false;
                }
                else if (resultStr == "success")
                {
                    res.Message = $"更改信息用户成功";
                }
                else
                {
                    res.Message = $"更改信息用户失败";
                    res.Result = false;
                }
            }
            catch (Exception e)
            {
                res.Message = e.Message;
                res.Data = null;
                res.Result = false;
            }
            return new Utilities.JsonNetResult
            {
                Data = res
            };
        }
        /// <summary>
        /// Runs the same account-and-password query as login but only reports whether a row
        /// matched; Data is never filled, so callers get Message and Result alone.
        /// </summary>
        [ActionName("mp-verification"), AcceptVerbs("GET", "POST", "OPTIONS")]
        public ActionResult mpVerification(string account, string password)
        {
            DataResult<UserInfo> res = new DataResult<UserInfo>();
            try
            {
                if (string.IsNullOrEmpty(account))
                {
                    res.Message = "验证失败，账号不能为空";
                    return new Utilities.JsonNetResult
                    {
                        Data = res
                    };
                }
                if (string.IsNullOrEmpty(password))
                {
                    res.Message = "验证失败，密码不能为空";
                    return new Utilities.JsonNetResult
                    {
                        Data = res
                    };
                }
                // This query is identical to login's, so a change to one should be kept in step
                // with the other if both actions are to agree.
                string sql = $"select * from user_tb u,role_tb r where u.u_role=r.r_id and u.u_account=@account and u.u_pwd=@pwd";
                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add("@account", account);
                param.Add("@pwd", password);
                DataRow row = dbHelper.ExecuteReader(sql, param, CommandType.Text);
                if (row != null)
                {
                    res.Message = "验证成功";
                }
                else
                {
                    res.Message = "验证失败";
                    res.Result = false;
                }
            }
            catch (Exception e)
            {
                res.Message = e.Message;
                res.Data = null;
                res.Result = false;
            }
            return new Utilities.JsonNetResult
            {
                Data = res
            };
        }
        [ActionName("modify-password"), AcceptVerbs("GET", "POST", "OPTIONS")]
        public ActionResult ModifyPassword(string account, string new_password)
        {
            DataResult<string> res = new DataResult<string>();
            try
            {
                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add("@account", account);
                param.Add("@pwd", new_password);
                // The account parameter identifies the row to change; the procedure decides
                // whether the account exists and reports it through its returned text.
                object result = dbHelper.ExecuteOfValue("modify_password_proc", param, CommandType.StoredProcedure);
                string resultStr = result.ToString() ?? string.Empty;
                if (resultStr == "User-does-not-exist")
                {
                    res.Message = $"更改用户密码失败，不存在账号为{account}的用户";
                    res.Result = false;
                }
                else if (resultStr == "success")
                {
                    res.Message = $"更改密码成功";
                }
                else
                {
                    res.Message = $"更改密码失败";
                    res.Result = false;
                }
            }
            catch (Exception e)
            {
                res.Message = e.Message;
                res.Data = null;
                res.Result = false;
            }
            return new Utilities.JsonNetResult
            {
                Data = res
            };
        }
        /// <summary>
        /// Deletes by exact account match with inline SQL rather than a procedure; unlike the other
        /// writes, it does not report a missing account separately.
        /// </summary>
        [ActionName("delete-user"), AcceptVerbs("GET", "POST", "OPTIONS")]
        public ActionResult DeleteUser(string account)
        {
            DataResult<string> res = new DataResult<string>();
            try
            {
                string sql = $"delete from user_tb where u_account=@account";
                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add("@account", account);                
                // The helper's boolean is passed through unchanged as Result and also picks
                // between the success and failure messages.
                bool result = dbHelper.Execute(sql, param, CommandType.Text);
                res.Message = result ? "删除成功" : "删除失败";
                res.Result = result;
            }
            catch (Exception e)
            {
                // Exceptions, such as a constraint violation raised by the delete, are reported
                // the same way as in the other actions.
                res.Message = e.Message;
                res.Data = null;
                res.Result = false;
            }
            return new Utilities.JsonNetResult
            {
                Data = res
            };
        }
    }
}
