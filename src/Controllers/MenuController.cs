/*
 * Exposes the menu table as JSON actions. Adding, updating and checked deletion run stored
 * procedures, and each procedure's single returned status string is mapped to a message. Listing
 * and plain deletion send parameterized SQL through the shared DBHelper. Every action fills a
 * DataResult and returns it through JsonNetResult. Exceptions from the database layer are caught
 * inside each action, so the client receives a DataResult carrying the exception message instead
 * of an error page.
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
    public class MenuController : Controller
    {
        /// <summary>
        /// A DBHelper built without an argument reads the "connString" connection string from
        /// configuration. Each call on it opens and closes its own connection, so this field keeps
        /// no open connection between requests.
        /// </summary>
        readonly DBHelper dbHelper = new DBHelper();

        /// <summary>
        /// 添加菜单
        /// </summary>
        [AcceptVerbs("Get", "Post", "OPTIONS"), ActionName("Add_to_menu")]
        public ActionResult AddNewMenu(string name, string menuAction, string parentId)
        {
            DataResult<string> dataResult = new DataResult<string>();
            try
            {
                // Both checks return before any database call, so an empty name or parentId never
                // reaches the procedure.
                if (string.IsNullOrEmpty(name))
                {
                    dataResult.Message = "添加目录失败，目录名称不能为空";
                    return new JsonNetResult
                    {
                        Data = dataResult
                    };
                }

                if (string.IsNullOrEmpty(parentId))
                {
                    dataResult.Message = "添加失败，父ID不能为空";
                    return new JsonNetResult
                    {
                        Data = dataResult
                    };
                }

                Dictionary<string, Object> parameters = new Dictionary<string, Object>();
                parameters.Add("@name", name);
                parameters.Add("@menuAction", menuAction);
                parameters.Add("@parentId", parentId);

                // ExecuteOfValue returns the first column of the first row the procedure selects.
                // The branches below read it as a status string: "already-exist",
                // "The-parent-node-does-not-exist" or "success", and any other text falls to the
                // generic failure message.
                Object result = dbHelper.ExecuteOfValue("Menu_Add_proc",parameters,CommandType.StoredProcedure);

                string resultMsg = result.ToString() ?? string.Empty;

               
                if (resultMsg == "already-exist")
                {
                    dataResult.Message = $"目录添加失败，已经存在{name}";
                    dataResult.Result = false;
                }
                else if (resultMsg == "The-parent-node-does-not-exist")
                {
                    dataResult.Message = $"目录添加失败，{parentId}这个父节点不存在";
                    dataResult.Result = false;
                }
                else if (resultMsg == "success")
                {
                    dataResult.Message = "目录添加成功";
                }
                else
                {
                    dataResult.Message = "目录添加失败";
                    dataResult.Result = false;
                }

            }
            catch (Exception ex)
            {
                // DBHelper rethrows database errors, so their text reaches the client here as the
                // message. Data is cleared so that no partial payload is returned.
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
        [AcceptVerbs("Get", "Post", "OPTIONS"), ActionName("menu-list")]
        public ActionResult GetMenuList(string id, string name, string menuAction, string parentId)
        {
            // Data starts as an empty list, so a query that matches no rows returns an empty array
            // rather than null; only the catch block sets it to null.
            DataResult<List<Menu>> dataResult = new DataResult<List<Menu>>();
            dataResult.Data = new List<Menu>();

            try
            {
                // The constant "1=1" condition lets every optional filter be appended as " and
                // ...". Its trailing space is what separates it from the id filter, which has no
                // leading space. Example: name "sys" and parentId "0" give "... where 1=1  and
                // m_name LIKE @name and m_parentId = @parentId", with @name bound to "%sys%".
                string sqlText = string.Format($"select * from menu_tb where 1=1 ");
                Dictionary<string, Object> parameters = new Dictionary<string, Object>();

                // Only id, name and parentId narrow the query: id and parentId match exactly, name
                // matches as a substring.
                if (!string.IsNullOrEmpty(id))
                {
                    sqlText += string.Format($"and m_id = @id");
                    parameters.Add("@id", id);
                }
                if (!string.IsNullOrEmpty(name))
                {
                    sqlText += string.Format($" and m_name LIKE @name");
                    // The % wildcards go into the bound value, not the SQL text, so LIKE matches
                    // the name anywhere in m_name while the statement itself stays fixed.
                    parameters.Add("@name", "%" + name + "%");
                }
                if (!string.IsNullOrEmpty(parentId))
                {
                    sqlText += string.Format($" and m_parentId = @parentId");
                    parameters.Add("@parentId", parentId);
                }

                // ExecuteTable returns the first result set as a DataTable. No ORDER BY is given,
                // so rows arrive in whatever order the database returns them.
                DataTable dt = dbHelper.ExecuteTable(sqlText, parameters, System.Data.CommandType.Text);

                foreach (DataRow dr in dt.Rows)
                {
                    Menu menu = new Menu();
                    // ToString on a DBNull column yields an empty string, so NULL values in the
                    // table become "" in the JSON rather than null.
                    menu.Id = dr["m_id"].ToString();
                    menu.Name = dr["m_name"].ToString();
                    menu.Action = dr["m_action"].ToString();
                    menu.ParentId = dr["m_parentId"].ToString();

                    dataResult.Data.Add(menu);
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
        /// 获取目录信息
        /// </summary>
        [AcceptVerbs("Get", "Post", "OPTIONS"), ActionName("menu-tree-list")]
        public ActionResult GetMenuTreeList(string name, string menuAction, string parentId)
        {
            DataResult<List<Menu>> dataResult = new DataResult<List<Menu>>();
            dataResult.Data = new List<Menu>();

            try
            {
                // Without parentId every menu row is returned. With it, only rows whose m_parentId
                // equals that value come back: the direct children of that node, not deeper
                // descendants.
                string sqlText = string.Format($"select * from menu_tb ");
                Dictionary<string, Object> parameters = new Dictionary<string, Object>();

                if (!string.IsNullOrEmpty(parentId))
                {
                    sqlText += string.Format($"where m_parentId = @parentId");
                    parameters.Add("@parentId", parentId);
                }

                DataTable dt = dbHelper.ExecuteTable(sqlText, parameters, System.Data.CommandType.Text);

                foreach (DataRow dr in dt.Rows)
                {
                    Menu menu = new Menu();
                    menu.Id = dr["m_id"].ToString();
                    menu.Name = dr["m_name"].ToString();
                    menu.Action = dr["m_action"].ToString();
                    menu.ParentId = dr["m_parentId"].ToString();

                    dataResult.Data.Add(menu);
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

        [AcceptVerbs("Get", "Post", "OPTIONS"), ActionName("delete-menu")]
        public ActionResult DeleteMenu(string id, string name, string menuAction, string parentId)
        {
            DataResult<string> dataResult = new DataResult<string>();

            try
            {
                //构建sql
                string sqlText = string.Format($"delete from menu_tb where m_id=@id");
                Dictionary<string, Object> parameters = new Dictionary<string, Object>();
                parameters.Add("@id", id);

                // Execute reports true only when at least one row was affected, so an id that
                // matches nothing is reported as a failed deletion rather than as an error. Unlike
                // delete-nodeId, nothing here reports whether the menu has child rows.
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

        [AcceptVerbs("Get", "Post", "OPTIONS"), ActionName("delete-nodeId")]
        public ActionResult DeleteMenuNode(string id, string name, string menuAction, string parentId)
        {
            DataResult<string> dataResult = new DataResult<string>();

            try
            {
                Dictionary<string, Object> parameters = new Dictionary<string, Object>();
                parameters.Add("@id", id);

                // The procedure reports its outcome as one status string. "Menu-does-not-exist"
                // and "Menu-has-child-node" each produce a specific message naming the id,
                // "success" confirms the deletion, and anything else becomes a generic failure.
                Object result = dbHelper.ExecuteOfValue("deleteMenu_proc", parameters, CommandType.StoredProcedure);

                string resultMsg = result.ToString() ?? string.Empty;

                if (resultMsg == "Menu-does-not-exist")
                {
                    dataResult.Message = $"删除目录失败，不存在该{id}目录";
                    dataResult.Result = false;
                }
                else if (resultMsg == "Menu-has-child-node")
                {
                    dataResult.Message = $"删除目录失败，该{id}目录下有子目录";
                    dataResult.Result = false;
                }
                else if (resultMsg == "success")
                {
                    dataResult.Message = "删除目录成功";
                }
                else
                {
                    dataResult.Message = "删除目录失败";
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

        [AcceptVerbs("Get", "Post", "OPTIONS"), ActionName("update-menu")]
        public ActionResult UpdateMenu(string id, string name, string menuAction, string parentId)
        {
            DataResult<string> dataResult = new DataResult<string>();

            try
            {

                Dictionary<string, Object> parameters = new Dictionary<string, Object>();
                parameters.Add("@id", id);
                parameters.Add("@name", name);
                parameters.Add("@menuAction", menuAction);
                parameters.Add("@parentId", parentId);

                // No input is checked before this call, so empty values go to the procedure as
                // given. Only "Menu-does-not-exist" gets a specific message, and any status other
                // than "success" counts as a failure.
                Object result = dbHelper.ExecuteOfValue("updateMenu_proc", parameters, CommandType.StoredProcedure);

                string resultMsg = result.ToString() ?? string.Empty;


                if (resultMsg == "Menu-does-not-exist")
                {
                    dataResult.Message = $"更改目录失败，不存在该{id}目录";
                    dataResult.Result = false;
                }
                else if (resultMsg == "success")
                {
                    dataResult.Message = "更改目录成功";
                }
                else
                {
                    dataResult.Message = "更改目录失败";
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
