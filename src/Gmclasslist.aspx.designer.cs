namespace GXML
{
    public partial class Gmclasslist
    {
        protected global::System.Web.UI.WebControls.Label Label1;
    }
}
