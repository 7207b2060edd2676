namespace GXML
{
    public partial class Glogin
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.TextBox username;

        protected global::System.Web.UI.WebControls.TextBox password;

        protected global::System.Web.UI.WebControls.TextBox validatecode;

        protected global::System.Web.UI.WebControls.Button Button1;
    }
}
