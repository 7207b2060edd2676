/*
 * Lets a logged-in user view and edit the site settings. Page_Load sends visitors without
 * Session["Username"] to Glogin.aspx. On the first request only, it fills the text boxes from the
 * application's AppSettings. Button1_Click then loads Gxml.config from the page's folder and
 * copies each box into the value attribute of the matching /appSettings/add element. It saves the
 * file and reloads the page through a script alert.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Configuration;
using System.Xml;


namespace GXML
{
    public partial class Gconfig : System.Web.UI.Page
    {
        /// <summary>
        /// Response.Redirect with only a URL ends the response, so the else branch never runs for
        /// an anonymous visitor.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            //没有登录时跳转到登录页面
            if (Session["Username"] == null)
            {
                Response.Redirect("Glogin.aspx");
            }
            else
            {
                // The boxes are filled only when this is not a postback, so what the user typed is
                // kept. On the save postback Page_Load runs before Button1_Click, and refilling
                // here would overwrite the edited boxes with the stored values before they are
                // read.
                if (!this.Page.IsPostBack)
                {
                    TextTitle.Text = System.Configuration.ConfigurationManager.AppSettings["SiteTitle"];
                    TextUrl.Text = System.Configuration.ConfigurationManager.AppSettings["SiteUrl"];

                    this.TextGxmlDataPath.Text = System.Configuration.ConfigurationManager.AppSettings["GxmlDataPath"];
                    this.TextGxmlPages.Text = System.Configuration.ConfigurationManager.AppSettings["GxmlPages"];
                    this.TextGxmlTempletPath.Text = System.Configuration.ConfigurationManager.AppSettings["GxmlTempletPath"];
                    this.TextGxmlTempletEncoding.Text = System.Configuration.ConfigurationManager.AppSettings["GxmlTempletEncoding"];
                    this.TextGxmlWritePath.Text = System.Configuration.ConfigurationManager.AppSettings["GxmlWritePath"];
                    this.TextGxmlWriteName.Text = System.Configuration.ConfigurationManager.AppSettings["GxmlWriteName"];
                    this.TextGxmlWriteTypes.Text = System.Configuration.ConfigurationManager.AppSettings["GxmlWriteTypes"];

                }
            }

        }
        protected void Button1_Click(object sender, EventArgs e)
        {
            //取得配置文件对象
            string strConfig = Server.MapPath("Gxml.config");
            //定义Xml文件
            XmlDocument xDoc = new XmlDocument();
            //试着加载配置文件
            try
            {
                // Any load failure, whether the file is missing or is not well-formed XML, lands
                // in the catch and stops the save with an alert; nothing is written.
                xDoc.Load(strConfig);
            }
            catch
            {
                Response.Write("<script>alert('读文件时错误,请检查 Gxml.config 文件是否存在!')</script>");
                return;
            }
            //读取第一级--get set root
            XmlNodeList xNodeL = xDoc.SelectNodes("/appSettings/add");
            //循环查找第二级
            foreach (XmlElement xE in xNodeL)
            {
                // The key attribute picks which box supplies the new value. Elements whose key is
                // not listed keep their value, and if a key appears twice, each copy gets the same
                // text.
                switch (xE.Attributes["key"].InnerXml)
                {
                    case "SiteTitle":
                        xE.Attributes["value"].Value = TextTitle.Text;
                        break;
                    case "SiteUrl":
                        xE.Attributes["value"].Value = TextUrl.Text;
                        break;
                    case "GxmlDataPath":
                        xE.Attributes["value"].Value = TextGxmlDataPath.Text;
                        break;
                    case "GxmlPages":

                        xE.Attributes["value"].Value = TextGxmlPages.Text;
                        break;
                    case "GxmlTempletPath":
                        xE.Attributes["value"].Value = TextGxmlTempletPath.Text;
                        break;
                    case "GxmlTempletEncoding":
                        xE.Attributes["value"].Value = TextGxmlTempletEncoding.Text;
                        break;
                    case "GxmlWritePath":
                        xE.Attributes["value"].Value = TextGxmlWritePath.Text;
                        break;
                    case "GxmlWriteName":
                        xE.Attributes["value"].Value = TextGxmlWriteName.Text;
                        break;
                    case "GxmlWriteTypes":
                        xE.Attributes["value"].Value = TextGxmlWriteTypes.Text;
                        break;
                }
            }
            //再试着写
            try
            {
                //保存文件
                xDoc.Save(strConfig);
                //提示信息
                Response.Write("<script>alert('OK,信息已保存!');window.location.href='Gconfig.aspx'; </script>");
            }
            catch
            {
                // Only save failures reach here. The page is not reloaded, so the boxes still show
                // the user's input.
                Response.Write("<script>alert('写文件时错误,请检查 Gxml.config 文件是否存在!')</script>");
            }
    
        }
    }
}
