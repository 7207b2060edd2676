/*
 * Adds an article category and rebuilds everything derived from the category list. Button1_Click
 * appends a class element with a new classid and the trimmed name to plugin/class.xml. It then
 * rereads that file and regenerates three fragments from every category: navigation links, select
 * options and plugin entries. The plugin fragments are merged into plugin/plugin.xml, and an empty
 * XmlData file named after the new id is created under GxmlDataPath. ReturnCount supplies the id
 * from the last category already stored.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Configuration;

namespace GXML
{
    public partial class Gmclass : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            //没有登录时跳转到登录页面
            if (Session["Username"] == null)
            {
                Response.Redirect("Glogin.aspx");
            }
        }
        protected void Button1_Click(object sender, EventArgs e)
        {
            // A blank or whitespace-only name is rejected with an alert and nothing is written;
            // any other name is stored trimmed.
            if (string.IsNullOrWhiteSpace(addclassname.Text))
            {
                Response.Write("<script>alert('分类名不能为空!');window.location.href ='Gmclass.aspx'</script>");
            }
            else
            {
                //添加分类
                XmlDocument xml = new XmlDocument();
                xml.Load(Server.MapPath("plugin/class.xml"));


                //创建节点
                XmlElement xe1 = xml.CreateElement("class");
                XmlElement xe2 = xml.CreateElement("classid");
                XmlElement xe3 = xml.CreateElement("classname");

                //制作一个分类ID
                string newClassId = ReturnCount();  //id
                //添加内容
                xe2.InnerText = newClassId;
                xe3.InnerText = addclassname.Text.Trim(); //分类名称

                //添加到子节点  
                xe1.AppendChild(xe2);
                xe1.AppendChild(xe3);
                // Appending to the end makes the new class the document element's last child,
                // which is the node ReturnCount reads to build the next id.
                xml.DocumentElement.AppendChild(xe1);
                //保存文件
                xml.Save(Server.MapPath("plugin/class.xml"));
                
                 #region 创建多个分类所需配置
                //生成分类实现
                string gxmlDataPath = ConfigurationManager.AppSettings["GxmlDataPath"].ToString();
                // This encoding is used for every fragment written or read below, including
                // plugin.xml and the new data file.
                string gxmlTempletEncoding = ConfigurationManager.AppSettings["GxmlTempletEncoding"].ToString();
                // 写入分类文件格式是/分类ID/文章ID+扩展名
                // 写入路径格式是数据文件所在的根目录加上分类ID
                string gxmlWritePath = ConfigurationManager.AppSettings["GxmlWritePath"].ToString() + "/" ;
                string gxmlWriteTypes = ConfigurationManager.AppSettings["GxmlWriteTypes"].ToString();
                   
                StringBuilder sbNavigation = new StringBuilder("");// 分类导航构造器
                StringBuilder sbClassPlugins = new StringBuilder("");// 分类插件构造器
                StringBuilder sbGxmlClassOption = new StringBuilder("");// select对应option构造器                 
                
                //生成标签
                xml.Load(Server.MapPath("plugin/class.xml"));
                // Looping over all children of classes rebuilds each fragment in full on every
                // add. For classid 3, name News, GxmlWritePath news and GxmlWriteTypes html, the
                // navigation entry links to news/3/index.html with the text News, and the option
                // has the value 3.
                XmlNode root = xml.SelectSingleNode("classes");//查找<classes>
                XmlNodeList xnl = root.ChildNodes;//获取classes的所有子节点
                foreach (XmlNode xn in xnl)
                {

                    // 第一列为文章分类--navigation.html
                    sbNavigation.Append("<li><a href=\"" + gxmlWritePath + xn.SelectSingleNode("classid").InnerText + "/index." + gxmlWriteTypes + "\">" + xn.SelectSingleNode("classname").InnerText + "</a></li>");

                    //文章列表菜单
                    sbClassPlugins.Append("<plugin><pluginName>" + System.Security.SecurityElement.Escape(xn.SelectSingleNode("classname").InnerText) + "</pluginName><pluginPath>plugin/class" + xn.SelectSingleNode("classid").InnerText + ".html</pluginPath><pluginLabel>$分类" + xn.SelectSingleNode("classid").InnerText + "$</pluginLabel><pluginVer>N/A</pluginVer></plugin>");

                    // 第一列为文章分类--结果集option
                    sbGxmlClassOption.Append("<option value=\"" + xn.SelectSingleNode("classid").InnerText + "\">" + xn.SelectSingleNode("classname").InnerText + "</option>");

                }
                // 第二列为文章分类--存储
                System.IO.File.WriteAllText(Server.MapPath("plugin/classoption.html"), "<select name=\"classs\" id=\"classs\"><option value=\"\">请选择分类</option>" + sbGxmlClassOption.ToString() + "</select>", System.Text.Encoding.GetEncoding(gxmlTempletEncoding));
                // 第一列为文章分类--存储
                System.IO.File.WriteAllText(Server.MapPath("plugin/navigation.html"), sbNavigation.ToString(), System.Text.Encoding.GetEncoding(gxmlTempletEncoding));
                // 三列为文章分类--存储
                System.IO.File.WriteAllText(Server.MapPath("plugin/classs.html"), sbClassPlugins.ToString(), System.Text.Encoding.GetEncoding(gxmlTempletEncoding));
                // 文件内容字符串，编码为UTF-8的内容
                // 在文章插入文件列表中的,进行替换!
                string plugPath = Server.MapPath("plugin/plugin.xml");
                // plugin.xml is rebuilt from plugin.html, then the classs.html just written, then
                // diyins.html, all wrapped in one plugins element, so the new category's plugin
                // entry is included. Each of the three files must exist or ReadAllText throws.
                String textContent = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plugins>" + System.IO.File.ReadAllText(Server.MapPath("plugin/plugin.html"), System.Text.Encoding.GetEncoding(gxmlTempletEncoding)) + System.IO.File.ReadAllText(Server.MapPath("plugin/classs.html"), System.Text.Encoding.GetEncoding(gxmlTempletEncoding))+ System.IO.File.ReadAllText(Server.MapPath("plugin/diyins.html"), System.Text.Encoding.GetEncoding(gxmlTempletEncoding))+"</plugins>";
                // 写入文件
                System.IO.File.WriteAllText(plugPath, textContent, System.Text.Encoding.GetEncoding(gxmlTempletEncoding));
                                
                //创建该分类的数据文件XmlData+分类ID.xml
                if (!System.IO.Directory.Exists(Server.MapPath(gxmlDataPath)))
                {
                    // The data folder is created on demand, so the first category can be added
                    // before the folder exists.
                    System.IO.Directory.CreateDirectory(Server.MapPath(gxmlDataPath));
                }
                String textAdd = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><channel></channel>";
                // The new category starts with an empty channel element; File.WriteAllText
                // replaces any file already at that path.
                System.IO.File.WriteAllText(Server.MapPath(gxmlDataPath +"/XmlData"+newClassId+".xml"), textAdd, System.Text.Encoding.GetEncoding(gxmlTempletEncoding));
                
                //返回信息
                Response.Write("<script>alert('添加分类成功!');window.location.href ='Gmclasslist.aspx'</script>");   
 
                #endregion
           }
   
 
        }
        /// <summary>
        /// Reads plugin/class.xml from disk, so in Button1_Click it runs before the new class is
        /// appended and saved. For a last classid of 7 it returns 8; with no children under the
        /// document element it returns 0. A classid that is not a non-negative integer makes
        /// Convert.ToUInt32 throw.
        /// </summary>
        public string ReturnCount()
        {
            string strId = string.Empty;
            XmlDocument xml = new XmlDocument();
            xml.Load(Server.MapPath("plugin/class.xml"));
            XmlNode xn = xml.DocumentElement.LastChild;
            if (xn != null)
            {
                strId = Convert.ToString(Convert.ToUInt32(xn["classid"].InnerText) + 1);
            }
            else
            {
                strId = Convert.ToString(0);
            }

            return strId;
        }
    }
}
