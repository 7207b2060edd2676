namespace GXML
{
    public partial class Gmclass
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.TextBox addclassname;

        protected global::System.Web.UI.WebControls.Button Button1;
    }
}
