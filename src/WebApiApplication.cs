/*
 * Runs once when the application starts, registering areas and then the
 * api/{controller}/{action}/{id} route.
 */
using System.Web;
using System.Web.Mvc;

namespace backManament_aspnet
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            //把指定程序集中的所有区域注册
            AreaRegistration.RegisterAllAreas();
            //注册路由
            RouteConfig.RegisterRoutes(System.Web.Routing.RouteTable.Routes);
        }
    }
}
