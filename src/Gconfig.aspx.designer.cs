namespace GXML
{
    public partial class Gconfig
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.TextBox TextTitle;

        protected global::System.Web.UI.WebControls.TextBox TextUrl;

        protected global::System.Web.UI.WebControls.TextBox TextGxmlDataPath;

        protected global::System.Web.UI.WebControls.TextBox TextGxmlPages;

        protected global::System.Web.UI.WebControls.TextBox TextGxmlTempletPath;

        protected global::System.Web.UI.WebControls.TextBox TextGxmlTempletEncoding;

        protected global::System.Web.UI.WebControls.TextBox TextGxmlWritePath;

        protected global::System.Web.UI.WebControls.TextBox TextGxmlWriteName;

        protected global::System.Web.UI.WebControls.TextBox TextGxmlWriteTypes;

        protected global::System.Web.UI.WebControls.Button Button1;
    }
}
