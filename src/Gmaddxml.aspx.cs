/*
 * For a logged-in session, shows the category dropdown loaded from plugin/classoption.html, or
 * alerts and sends the browser to Gmclass.aspx when that file does not exist. On submit,
 * Button1_Click appends a new <item> to the category's XML file under GxmlDataPath. It then
 * redirects to page 0 of that category's list.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;

namespace GXML
{
    public partial class Gmaddxml : System.Web.UI.Page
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
                //还没有分类时提示
                if (!System.IO.File.Exists(Server.MapPath("plugin/classoption.html")))
                {
                    Response.Write("<script>alert('没有建立分类，请先添加文章分类!');window.location.href ='Gmclass.aspx';</script>");
                }
                else
                {
                    //分类下拉列表
                    string gxmlTempletEncoding = ConfigurationManager.AppSettings["GxmlTempletEncoding"].ToString();
                    // The file is decoded with the encoding named by the GxmlTempletEncoding app
                    // setting, so that value must be a name Encoding.GetEncoding accepts.
                    Label.Text = System.IO.File.ReadAllText(Server.MapPath("plugin/classoption.html"), System.Text.Encoding.GetEncoding(gxmlTempletEncoding));
                }
            }
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            // Read from Request.Form because the dropdown markup is injected as text into Label
            // rather than declared as a server control.
            string classs = Request.Form["classs"];
            if (string.IsNullOrEmpty(this.addtitle.Text) || string.IsNullOrEmpty(this.addcontent.Value) || string.IsNullOrEmpty(classs))
            {
                Response.Write("<script>alert('文章标题、内容和分类不能为空!');window.location.href ='Gmaddxml.aspx'</script>");
                return;
            }
            // For example, GxmlDataPath "data" with classs "3" gives data/XmlData3.xml; the file
            // must already exist because it is loaded before anything is written.
            string xmlPath = ConfigurationManager.AppSettings["GxmlDataPath"].ToString() + "/XmlData" + classs + ".xml";//创建文件名称
            XmlDocument objXMLDoc = new XmlDocument();
            objXMLDoc.Load(Server.MapPath(xmlPath));//加载XML文档
            //文章ID为最后一篇文章ID加1
            XmlNode last = objXMLDoc.DocumentElement.LastChild;
            // The new id is the last child's id plus one, so 41 gives "42", and an empty root
            // gives "0". This relies on the last child holding an id element with a non-negative
            // integer.
            string id = last != null ? Convert.ToString(Convert.ToUInt32(last["id"].InnerText) + 1) : "0";
            XmlElement item = objXMLDoc.CreateElement("item");
            item.AppendChild(objXMLDoc.CreateElement("id")).InnerText = id;
            //标题、作者、内容和图片用CDATA保存，与修改文章相同
            string[] names = { "title", "author", "description", "image" };
            string[] values = { this.addtitle.Text.Trim(), this.addauthor.Text.Trim(), this.addcontent.Value, this.imageurl.Text.Trim() };
            for (int i = 0; i < names.Length; i++)
            {
                // CDATA keeps markup in these values, such as HTML in the description, as literal
                // text instead of parsed XML.
                item.AppendChild(objXMLDoc.CreateElement(names[i])).AppendChild(objXMLDoc.CreateCDataSection(values[i]));
            }
            item.AppendChild(objXMLDoc.CreateElement("pubDate")).InnerText = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            objXMLDoc.DocumentElement.AppendChild(item);
            // Saving rewrites the whole file with the new item appended at the end, which keeps
            // the next id computation working.
            objXMLDoc.Save(Server.MapPath(xmlPath));

            Response.Write("<script>alert('文章添加成功!');window.location.href ='Gmindexlist.ashx?page=0&classs=" + classs + "'</script>");
        }
    }
}
