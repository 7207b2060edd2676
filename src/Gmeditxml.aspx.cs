/*
 * Lets a logged-in user edit one item in a category's XML data file. On the first request that
 * carries an aid, Page_Load finds the item and copies its author, title, description and image
 * into the form. Button1_Click reloads the same file, writes the form values back as CDATA
 * sections and saves. Both handlers build the file path from the classid query value, checked by
 * IsPathSegment, and select the item by its id child through XPathLiteral, so each request must
 * carry classid and aid.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.IO;

namespace GXML
{
    public partial class Gmeditxml : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Without a Username in session the page redirects to the login page and loads
            // nothing.
            if (Session["Username"] == null)
            {
                Response.Redirect("Glogin.aspx");
            }
            else
            {
                // The fields are filled only on the first request, so on postback they keep the
                // user's edits for Button1_Click to read.
                if (!IsPostBack)
                {
                    if (Request.QueryString["aid"] != null)
                    {
                        if (!IsPathSegment(Request.QueryString["classid"]))
                        {
                            Response.Write("<script>alert('错误，分类参数无效!');window.history.back(-1);</script>");
                            return;
                        }
                        // A missing classid passes IsPathSegment, which gives a path ending in
                        // /XmlData.xml with no class suffix.
                        string xmlPath = ConfigurationManager.AppSettings["GxmlDataPath"].ToString() + "/XmlData" + Request.QueryString["classid"] + ".xml";//创建文件名称
                        XmlDocument objXMLDoc = new XmlDocument();
                        objXMLDoc.Load(Server.MapPath(xmlPath));//加载XML文档
                        // XPathLiteral quotes the aid so that quotes in it cannot close the
                        // predicate; only the first matching item is used.
                        XmlNodeList objXMLNL = objXMLDoc.SelectNodes("channel/item[id=" + XPathLiteral(Request.QueryString["aid"]) + "]");
                        XmlNode theXN = objXMLNL.Item(0);
                        if (theXN == null) { Response.Write("<script>alert('错误，数据不存在!');window.history.back(-1);</script>"); return; }
                        this.addauthor.Text = theXN["author"].InnerText;
                        this.addtitle.Text = theXN["title"].InnerText;
                        this.addcontent.Value = theXN["description"].InnerText;
                        this.imageurl.Text = theXN["image"].InnerText;

                    }

                }
            }

        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            if (!IsPathSegment(Request.QueryString["classid"]))
            {
                Response.Write("<script>alert('错误，分类参数无效!');window.history.back(-1);</script>");
                return;
            }
            string xmlPath = ConfigurationManager.AppSettings["GxmlDataPath"].ToString() + "/XmlData" + Request.QueryString["classid"] + ".xml";//创建文件名称
            
            XmlDocument objXMLDoc = new XmlDocument();
            objXMLDoc.Load(Server.MapPath(xmlPath));//加载XML文档
            XmlNodeList objXMLNL = objXMLDoc.SelectNodes("channel/item[id=" + XPathLiteral(Request.QueryString["aid"]) + "]");
            XmlNode theXN = objXMLNL.Item(0);
            if (theXN == null) { Response.Write("<script>alert('错误，数据不存在!');window.history.back(-1);</script>"); return; }
            // Setting InnerText to empty first removes the old child nodes; without it the new
            // CDATA would follow the old text and the value would appear twice.
            theXN["author"].InnerText = "";
            theXN["author"].AppendChild(objXMLDoc.CreateCDataSection(this.addauthor.Text.Trim()));
            theXN["title"].InnerText = "";
            theXN["title"].AppendChild(objXMLDoc.CreateCDataSection(this.addtitle.Text.Trim()));
            theXN["image"].InnerText = "";
            theXN["image"].AppendChild(objXMLDoc.CreateCDataSection(this.imageurl.Text.Trim()));
            // The description keeps its whitespace, while author, title and image are trimmed.
            XmlCDataSection contentCData = objXMLDoc.CreateCDataSection(this.addcontent.Value);
            // When the title or content is empty, the author, title and image changes above stay
            // in memory only, because Save is not reached and the file is unchanged.
            if (string.IsNullOrEmpty(this.addtitle.Text) || string.IsNullOrEmpty(this.addcontent.Value))
            {
                Response.Write("<script>alert('文章标题和内容不能为空!');window.location.href ='Gmaddxml.aspx'</script>");
            }
            else
            {
                theXN["description"].InnerText = "";
                theXN["description"].AppendChild(contentCData);
                objXMLDoc.Save(Server.MapPath(xmlPath));

                // JavaScriptStringEncode escapes page and classid so they fit inside the
                // single-quoted script string.
                Response.Write("<script>alert('文章修改成功!');window.location.href ='Gmindexlist.ashx?page=" + HttpUtility.JavaScriptStringEncode(Request.QueryString["page"]) + "&classs=" + HttpUtility.JavaScriptStringEncode(Request.QueryString["classid"]) + "'</script>");

            }
            
            



        }

        /// <summary>
        /// Treats null as valid. Otherwise it rejects characters invalid in file names, which on
        /// Windows include / and \, and it rejects the names . and .., so the value is a single
        /// name segment.
        /// </summary>
        private static bool IsPathSegment(string value)
        {
            if (value == null) return true;
            return value.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && value != "." && value != "..";
        }

        /// <summary>
        /// An XPath 1.0 string literal has no escape, so the value is wrapped in whichever quote it
        /// lacks. When it holds both, it is split on ' and joined with concat, so a'b"c becomes
        /// concat('a',"'",'b"c').
        /// </summary>
        private static string XPathLiteral(string value)
        {
            if (value == null) return "''";
            if (value.IndexOf('\'') < 0) return "'" + value + "'";
            if (value.IndexOf('"') < 0) return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }
    }
}
