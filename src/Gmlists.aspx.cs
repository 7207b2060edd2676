/*
 * Shows one category's articles a page at a time for a logged-in user. Page_Load checks the
 * session, then turns the stored plugin/classoption.html select into a jump menu whose options
 * load Gmlists.aspx with classid set to the option value. With a classid, it loads that category's
 * data file and works out the page count and an item window. It renders each item with its
 * published link, edit and delete links, and a pager. Page 0, the default, shows the last items in
 * the file.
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
    public partial class Gmlists : System.Web.UI.Page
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
                    // Gmclass writes classoption.html when a category is added, so the file's
                    // absence is taken to mean there are no categories yet.
                    Response.Write("<script>alert('没有建立分类，请先添加文章分类!');window.location.href ='Gmclass.aspx';</script>");
                }
                else
                { 
                    //读select下接option并替换实现指定跳转            
                    string gxmlTempletEncoding = ConfigurationManager.AppSettings["GxmlTempletEncoding"].ToString();

                    //下拉列表需要添加的替换代码
                    Label.Text = System.IO.File.ReadAllText(Server.MapPath("plugin/classoption.html"), System.Text.Encoding.GetEncoding(gxmlTempletEncoding)).Replace("<select name=", "<select onchange='self.location.href=options[selectedIndex].value' name=").Replace("<option value=\"", "<option value=\"Gmlists.aspx?classid=");

                    //显示分类信息
                    if (Request.QueryString["classid"] != null)
                    {

                        // The raw query value is used both in the data file name and in every
                        // generated link.
                        string id = Request.QueryString["classid"];
                        //显示分类列表
                        string gxmlDataPath = ConfigurationManager.AppSettings["GxmlDataPath"].ToString();
                        // 写入分类文件格式是/分类/文章ID+扩展名
                        // 写入路径格式是数据文件所在的根目录加上新闻
                        string gxmlWritePath = ConfigurationManager.AppSettings["GxmlWritePath"].ToString() + "/";
                        string gxmlWriteName = ConfigurationManager.AppSettings["GxmlWriteName"].ToString();
                        string gxmlWriteTypes = ConfigurationManager.AppSettings["GxmlWriteTypes"].ToString();
                        StringBuilder sbInsert = new StringBuilder("<ul>");//插入内容构造器

                        // The candidate path is resolved to its full form, so separators or ..
                        // segments in classid are accounted for before the comparison.
                        string dataFile = System.IO.Path.GetFullPath(Server.MapPath(gxmlDataPath + "/XmlData" + id + ".xml"));
                        string dataDir = System.IO.Path.GetFullPath(Server.MapPath(gxmlDataPath)).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
                        // Only a file whose parent directory equals the data directory, ignoring
                        // case, is loaded. For classid 3 that is XmlData3.xml directly inside
                        // GxmlDataPath; anything resolving elsewhere shows the prompt instead.
                        if (!string.Equals(System.IO.Path.GetDirectoryName(dataFile), dataDir, StringComparison.OrdinalIgnoreCase))
                        {
                            Label1.Text = "请选择分类";
                            Label2.Text = "";
                            return;
                        }

                        XmlDocument xml = new XmlDocument();
                        // A classid with no data file makes Load throw.
                        xml.Load(dataFile);
                        // 从文件尾部开始读
                        //文章XML
                        XmlNode root = xml.SelectSingleNode("channel");//查找<channel>
                        XmlNodeList xnl = root.ChildNodes;//获取channel的所有子节点
                        
                        int total = xnl.Count;//显示全部根节点
                        // 获取配置的分列数量
                        int pagesize = Convert.ToInt32(ConfigurationManager.AppSettings["GxmlPages"].ToString());
                        // The page size is capped at the item count when there are items, so with
                        // 6 items and GxmlPages 10 the size becomes 6 and there is one page.
                        if (pagesize > total && total > 0)
                        {
                            pagesize = total;
                        }
                        int totalPage; //总页数
                        // Ceiling division: 23 items at 10 per page give 2 full pages plus a
                        // remainder, so 3 pages; with 0 items the count is 0.
                        if (total % pagesize > 0)
                        {
                            totalPage = total / pagesize + 1;
                        }
                        else totalPage = (total / pagesize);//
                        int currentPage; //当前页面
                        // A missing Page means page 0; a non-numeric value makes Convert.ToInt32
                        // throw.
                        if (Request.QueryString["Page"] != null) currentPage = Convert.ToInt32(Request.QueryString["Page"]); else currentPage = 0;//不足够读出下一页
                        // A number beyond the last page falls back to page 0.
                        if (currentPage > totalPage)
                        {
                            currentPage = 0; //跳到第一页
                        }
                        string strPageLink;//页码显示
                        //分页处理
                        if (totalPage > 1)//大于1页时可以分页
                        {
                            // Page 0 has no next link, and its previous link goes to totalPage -
                            // 1. Page 1 has only a next link, to page 2, and the last page has
                            // only a previous link. Pages in between have both.
                            if (currentPage <= 1)//处理当前页小于等于1时
                            {
                                if (currentPage == 1)//显示上一页
                                {
                                    strPageLink = "共" + totalPage + "页 上一页 <a href=\"Gmlists.aspx?classid=" + id + "&Page=" + (currentPage + 1) + "\">下一页</a>";
                                }
                                else//不显示上一页
                                {
                                    strPageLink = "共" + totalPage + "页 <a href=\"Gmlists.aspx?classid=" + id + "&Page=" + (totalPage - 1) + "\">上一页</a> 下一页 ";
                                }
                            }
                            else//处理当前页大于1时
                            {
                                if (totalPage == currentPage)//在尾部不显示下一页
                                {
                                    strPageLink = "共" + totalPage + "页 <a href=\"Gmlists.aspx?classid=" + id + "&Page=" + (currentPage - 1) + "\">上一页</a> 下一页 ";
                                }
                                else//除此之外是显示
                                {
                                    strPageLink = "共" + totalPage + "页 <a href=\"Gmlists.aspx?classid=" + id + "&Page=" + (currentPage - 1) + "\">上一页</a> <a href=\"Gmlists.aspx?classid=" + id + "&Page=" + (currentPage + 1) + "\">下一页</a>";
                                }
                            }
                        }
                        else//小于等于1时不可以分页，显示页面分割符
                        {
                            strPageLink = "共" + totalPage + "页 上一页 下一页";
                        }
                        //处理小于1页时显示
                        int intFrom = (currentPage - 1) * pagesize;
                        // Pages count from 1 here: with 10 per page, page 2 covers indices 10 to
                        // 19 and page 1 starts at 0.
                        if (intFrom < 0)
                        {
                            intFrom = 0;
                        }
                        int intTo = currentPage * pagesize - 1;
                        // The end is capped at total, one past the last index, so with 23 items
                        // page 3 covers 20 to 22.
                        if (intTo > total)
                        {
                            intTo = total;
                        }
                        //跳转到首页的情况
                        if (!(currentPage > 0))
                        {
                            // Page 0 takes the last pagesize items. With 23 items and 10 per page
                            // it covers 13 to 22, which overlaps pages 2 and 3 rather than
                            // matching page 1.
                            intFrom = total - pagesize;
                            if (intFrom < 0)
                            {
                                intFrom = 0;
                            }
                            intTo = total;
                        }
                        int record = 0;//显示页面
                        foreach (XmlNode xn in xnl)
                        {
                            // Both bounds are inclusive, matching the windows worked out above.
                            if (record >= intFrom && record <= intTo)
                            {
                                // Each item shows its id and a title linked to
                                // GxmlWritePath/classid/GxmlWriteName plus id and the
                                // GxmlWriteTypes extension. The edit link goes to Gmeditxml.aspx
                                // and the delete link to Gconfigin.ashx with a=delaxml; both carry
                                // the current page and classid.
                                sbInsert.Append("<li style='padding-bottom:8px;border-bottom: 1px solid #ebebeb;line-height:18px;margin: 0 0 1em;'>[ID:" + xn.SelectSingleNode("id").InnerText + "] [标题:<a href='" + gxmlWritePath + id + "/" + gxmlWriteName + xn.SelectSingleNode("id").InnerText + "." + gxmlWriteTypes + "'>"
                                + xn.SelectSingleNode("title").InnerText
                                + "</a>] [<a href='Gmeditxml.aspx?aid="
                                + xn.SelectSingleNode("id").InnerText + "&page=" + currentPage + "&classid=" + id
                                + "'>修改</a>] [<a href='Gconfigin.ashx?a=delaxml&aid="
                                + xn.SelectSingleNode("id").InnerText + "&page=" + currentPage + "&classid=" + id
                                     + "'>删除</a>]</li>");
                            }
                            record++;
                        }
                        Label1.Text = sbInsert.ToString() + "</ul>";
                        Label2.Text = strPageLink;
                    }
                    else
                    {
                        // Without classid, only the jump menu is shown, with a prompt to pick a
                        // category.
                        Label1.Text = "请选择分类";
                        Label2.Text = "";
                    }
                   
                }
                
            
            }

        }
    }
}
