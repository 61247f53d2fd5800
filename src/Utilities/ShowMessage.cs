/*
 * Writes a script tag into the current response that shows a browser alert with the message;
 * AlertJump then also navigates to the given URL.
 */
using System.Web;

namespace backManament_aspnet.Utilities
{
    public class ShowMessage
    {
        //一般提示
        public static void Alert(string strMsg)
        {
            HttpContext.Current.Response.Write("<Script Language='JavaScript'>window.alert('" + strMsg + "');</script>");
        }
        //提示跳转
        public static void AlertJump(string strMsg, string Url)
        {
            HttpContext.Current.Response.Write("<Script Language='JavaScript'>window.alert('" + strMsg + "');window.location.href ='" + Url + "'</script>");
        }
    }
}
