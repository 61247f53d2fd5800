namespace backManament_aspnet.Views
{
    public partial class list
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Label lblName;

        protected global::System.Web.UI.WebControls.TextBox text_account;

        protected global::System.Web.UI.WebControls.TextBox text_name;

        protected global::System.Web.UI.WebControls.TextBox text_tel;

        protected global::System.Web.UI.WebControls.Button Button1;

        protected global::System.Web.UI.WebControls.Button Button2;

        protected global::System.Web.UI.HtmlControls.HtmlTableCell number;

        protected global::System.Web.UI.HtmlControls.HtmlTableCell account;

        protected global::System.Web.UI.HtmlControls.HtmlTableCell name;

        protected global::System.Web.UI.HtmlControls.HtmlTableCell tel;

        protected global::System.Web.UI.HtmlControls.HtmlTableCell email;

        protected global::System.Web.UI.HtmlControls.HtmlTableCell head_portrait;

        protected global::System.Web.UI.HtmlControls.HtmlTableCell user_role;

        protected global::System.Web.UI.WebControls.Button delete;

        protected global::System.Web.UI.WebControls.Button update;
    }
}
