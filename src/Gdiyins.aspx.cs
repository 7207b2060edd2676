/*
 * For a logged-in session, renders one editable form per child of <diyins> in plugin/diyin.xml,
 * posting its field values to Gconfigin.ashx with action editdiyin, plus a delete link. Visitors
 * without Session["Username"] are redirected to Glogin.aspx. All HTML is collected in a
 * StringBuilder and assigned to Label1 in one step.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace GXML
{
    public partial class Gdiyins : System.Web.UI.Page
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
                //显示自定义调用列表
                string[] fields = { "TempletPath", "classid", "StarNodes", "EndNodes", "WritePath", "Tnumber", "Cnumber" };
                StringBuilder sbInsert = new StringBuilder("<ul>");//插入内容构造器
                XmlDocument xml = new XmlDocument();
                xml.Load(Server.MapPath("plugin/diyin.xml"));
                XmlNode root = xml.SelectSingleNode("diyins");//查找<diyins>
                foreach (XmlNode xn in root.ChildNodes)
                {
                    string id = xn.SelectSingleNode("diyinid").InnerText;
                    sbInsert.Append("<li style='padding-bottom:8px;border-bottom: 1px solid #ebebeb;line-height:18px;margin: 0 0 1em;'><form method='post' action='Gconfigin.ashx?a=editdiyin&diyinid=" + id + "'>[ID:" + id + "] [标签:" + xn.SelectSingleNode("pluginLabel").InnerText + "]");
                    foreach (string field in fields)
                    {
                        // Values are attribute-encoded because they sit inside single-quoted value
                        // attributes, where a quote in a path would otherwise end the attribute
                        // early.
                        sbInsert.Append(" [" + field + ":<input type='text' name='" + field + "' value='" + HttpUtility.HtmlAttributeEncode(xn.SelectSingleNode(field).InnerText) + "' />]");
                    }
                    sbInsert.Append(" <input type='submit' value='修改' /> [<a href='Gconfigin.ashx?a=deldiyin&diyinid=" + id + "'>删除</a>]</form></li>");
                }
                Label1.Text = sbInsert.ToString() + "</ul>";
            }
        }
    }
}
