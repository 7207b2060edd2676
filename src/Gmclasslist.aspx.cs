/*
 * For a logged-in session, lists each child of <classes> in plugin/class.xml as a small form that
 * posts a new classname to Gconfigin.ashx with action editclass. Each form also links to that
 * category's articles in Gmlists.aspx and to deletion. Visitors without Session["Username"] go to
 * Glogin.aspx.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace GXML
{
    public partial class Gmclasslist : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            //没有登录时跳转到登录页面
            if (Session["Username"] == null)
            {
                Response.Redirect("Glogin.aspx");
            }
            else
            {
                //显示分类列表
                StringBuilder sbInsert = new StringBuilder("<ul>");//插入内容构造器
                XmlDocument xml = new XmlDocument();
                xml.Load(Server.MapPath("plugin/class.xml"));
                XmlNode root = xml.SelectSingleNode("classes");//查找<classes>
                foreach (XmlNode xn in root.ChildNodes)
                {
                    string id = xn.SelectSingleNode("classid").InnerText;
                    // The name is attribute-encoded because it sits in a single-quoted value
                    // attribute. The edit and delete links pass the id as classoid, while the
                    // articles link passes it as classid.
                    sbInsert.Append("<li style='padding-bottom:8px;border-bottom: 1px solid #ebebeb;line-height:18px;margin: 0 0 1em;'><form method='post' action='Gconfigin.ashx?a=editclass&classoid=" + id + "'>[ID:" + id + "] [分类名:<input type='text' name='classname' value='" + HttpUtility.HtmlAttributeEncode(xn.SelectSingleNode("classname").InnerText) + "' />] <input type='submit' value='修改' /> [<a href='Gmlists.aspx?classid=" + id + "'>文章</a>] [<a href='Gconfigin.ashx?a=delclass&classoid=" + id + "'>删除</a>]</form></li>");
                }
                Label1.Text = sbInsert.ToString() + "</ul>";
            }
        }
    }
}
