namespace GXML
{
    public partial class Gdiyins
    {
        protected global::System.Web.UI.WebControls.Label Label1;
    }
}
