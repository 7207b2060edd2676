namespace GXML
{
    public partial class Gmaddxml
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm form;

        protected global::System.Web.UI.WebControls.Label Label;

        protected global::System.Web.UI.WebControls.TextBox addtitle;

        protected global::System.Web.UI.HtmlControls.HtmlTextArea addcontent;

        protected global::System.Web.UI.WebControls.TextBox imageurl;

        protected global::System.Web.UI.WebControls.TextBox addauthor;

        protected global::System.Web.UI.WebControls.Button Button1;
    }
}
