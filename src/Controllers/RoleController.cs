/*
 * Offers the role table as JSON actions in the same shape as the menu controller. Adding and
 * updating go through stored procedures that answer with a status string; listing and deletion use
 * parameterized SQL through DBHelper. Each action returns a DataResult through JsonNetResult and
 * turns any database exception into a failure message instead of an error response.
 */
using backManament_aspnet.Models;
using backManament_aspnet.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace backManament_aspnet.Controllers
{
    public class RoleController : Controller
    {
        /// <summary>
        /// Each call opens and closes its own connection from the configured "connString", so this
        /// field keeps no open connection between actions.
        /// </summary>
        readonly DBHelper dbHelper = new DBHelper();

        /// <summary>
        /// 添加权限
        /// </summary>
        [AcceptVerbs("Get", "Post", "OPTIONS"), ActionName("Add_to_Role")]
        public ActionResult AddNewRole(string id, string name)
        {
            // Both checks return before any database call, so an empty id or name never reaches
            // "Add_to_proc".
            DataResult<string> dataResult = new DataResult<string>();

            try
            {
                if (string.IsNullOrEmpty(id))
                {
                    dataResult.Message = "添加权限失败，ID不能为空";
                    return new JsonNetResult
                    {
                        Data = dataResult
                    };
                }

                if (string.IsNullOrEmpty(name))
                {
                    dataResult.Message = "添加失败，名称不能为空";
                    return new JsonNetResult
                    {
                        Data = dataResult
                    };
                }

                Dictionary<string, Object> parameters = new Dictionary<string, Object>();
                parameters.Add("@id", id);
                parameters.Add("@name", name);

                // The procedure's single returned value is read as a status. "already-exist"
                // produces a message naming the id, "success" confirms the insert, and any other
                // value is reported as a generic failure.
                Object result = dbHelper.ExecuteOfValue("Add_to_proc", parameters, CommandType.StoredProcedure);

                string resultMsg = result.ToString() ?? string.Empty;
               
                if (resultMsg == "already-exist")
                {
                    dataResult.Message = $"权限添加失败，已经存在账号为{id}的用户";
                    dataResult.Result = false;
                }
                else if (resultMsg == "success")
                {
                    dataResult.Message = "权限添加成功";
                }
                else
                {
                    dataResult.Message = "权限添加失败";
                    dataResult.Result = false;
                }

            }
            catch (Exception ex)
            {
                // The exception text is passed to the client as the message, and Data is cleared.
                dataResult.Message = ex.Message;
                dataResult.Data = null;
                dataResult.Result = false;
            }
            return new JsonNetResult
            {
                Data = dataResult
            };

        }

        /// <summary>
        /// 获取信息
        /// </summary>
        [AcceptVerbs("Get", "Post", "OPTIONS"), ActionName("role-list")]
        public ActionResult GetRoleList(string id, string name)
        {
            DataResult<List<UserRole>> dataResult = new DataResult<List<UserRole>>();
            // Data starts as an empty list, so no matching rows gives an empty array; only the
            // catch block replaces it with null.
            dataResult.Data = new List<UserRole>();

            try
            {
                // The "1=1" base condition and its trailing space let each filter append " and
                // ..."; the id filter has no leading space and relies on that trailing space.
                string sqlText = string.Format($"select * from role_tb where 1=1 ");
                Dictionary<string, Object> parameters = new Dictionary<string, Object>();

                if (!string.IsNullOrEmpty(id))
                {
                    // The id is bound without added wildcards, so this LIKE acts as an exact match
                    // unless the id itself contains % or _. Name, by contrast, is wrapped in % for
                    // a substring match. Example: id "3" matches only "3", while name "adm"
                    // matches any r_name containing "adm".
                    sqlText += string.Format($"and r_id LIKE @id");
                    parameters.Add("@id", id);
                }

                if (!string.IsNullOrEmpty(name))
                {
                    sqlText += string.Format($" and r_name LIKE @name");
                    parameters.Add("@name", "%" + name + "%");
                }

                DataTable dt = dbHelper.ExecuteTable(sqlText, parameters, System.Data.CommandType.Text);

                foreach (DataRow dr in dt.Rows)
                {
                    UserRole userRole = new UserRole();
                    // DBNull columns become empty strings through ToString.
                    userRole.Id = dr["r_id"].ToString();
                    userRole.Name = dr["r_name"].ToString();

                    dataResult.Data.Add(userRole);
                }
                dataResult.Message = "查询成功";
            }
            catch (Exception ex)
            {
                dataResult.Message = ex.Message;
                dataResult.Data = null;
                dataResult.Result = false;
            }
            return new JsonNetResult()
            {
                Data = dataResult
            };
        }

        /// <summary>
        /// 删除权限
        /// </summary>
        [AcceptVerbs("Get", "Post", "OPTIONS"), ActionName("delete-role")]
        public ActionResult DeleteRole(string id, string name)
        {
            DataResult<string> dataResult = new DataResult<string>();

            try
            {
                //构建sql
                string sqlText = string.Format($"delete from [User_DB].[dbo].[role_tb] where r_id=@id");
                Dictionary<string, Object> parameters = new Dictionary<string, Object>();
                parameters.Add("@id", id);

                // Execute returns true only when at least one row was deleted, so an unknown id
                // yields "删除失败" instead of an exception.
                bool result = dbHelper.Execute(sqlText, parameters, System.Data.CommandType.Text);

                if (!result)
                {
                    dataResult.Message = "删除失败";
                    dataResult.Result = false;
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

            return new JsonNetResult
            {
                Data = dataResult
            };
        }

        //change the role
        [AcceptVerbs("Get", "Post", "OPTIONS"), ActionName("update-role")]
        public ActionResult UpdateRole(string id, string name)
        {
            DataResult<string> dataResult = new DataResult<string>();

            try
            {
                Dictionary<string, Object> parameters = new Dictionary<string, Object>();
                parameters.Add("@id", id);
                parameters.Add("@name", name);
                // Both values go to the procedure unchecked. "Role-does-not-exist" gets a message
                // naming the id, and any result other than "success" counts as a failure.
                Object result = dbHelper.ExecuteOfValue("updateRole_proc", parameters, CommandType.StoredProcedure);

                string resultMsg = result.ToString() ?? string.Empty;

                if (resultMsg == "Role-does-not-exist")
                {
                    dataResult.Message = $"更改权限失败，不存在该{id}权限";
                    dataResult.Result = false;
                }
                else if (resultMsg == "success")
                {
                    dataResult.Message = "更改权限成功";
                }
                else
                {
                    dataResult.Message = "更改权限失败";
                    dataResult.Result = false;
                }
            }
            catch (Exception ex)
            {
                dataResult.Message = ex.Message;
                dataResult.Data = null;
                dataResult.Result = false;
            }

            return new JsonNetResult
            {
                Data = dataResult
            };
        }
    }
}
