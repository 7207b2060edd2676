/*
 * Regenerates the static HTML for one category named by the classs query value: article pages, a
 * list page, and on the default run a site home page and extra index copies. The templates
 * index.html, list.html and view.html, plus the item template lists.html, come from the configured
 * template folder. Their placeholder tokens are filled from plugin/plugin.xml, plugin/class.xml,
 * an optional per-category HTML file and the category's XML data file. The Page value picks which
 * slice of items is rendered, and each written path is echoed to the response.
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
using System.Text;
using LitJson;
using System.Text.RegularExpressions;

namespace GXML
{
    /// <summary>
    /// IReadOnlySessionState gives the handler read access to Session, which the login check needs.
    /// </summary>
    public class Gmpagelist : IHttpHandler, System.Web.SessionState.IReadOnlySessionState, System.Web.SessionState.IRequiresSessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/html";
            // Without a Username in session the request is redirected and nothing is generated.
            if (context.Session["Username"] == null)
            {
                context.Response.Redirect("Glogin.aspx");
            }
            else
            {
                try
                {
                    // classs must be present and a single file-name segment, because it is
                    // concatenated into the data file name, the output folder and the plugin class
                    // paths.
                    if (context.Request.QueryString["classs"] == null) { context.Response.Write("<script>alert('错误，缺少分类参数!');window.history.back(-1);</script>"); return; }
                    if (!IsPathSegment(context.Request.QueryString["classs"])) { context.Response.Write("<script>alert('错误，分类参数无效!');window.history.back(-1);</script>"); return; }
                    // All paths are app-relative settings resolved with Server.MapPath, and every
                    // template read and page written uses the GxmlTempletEncoding encoding.
                    string istrTempleteEncoding = ConfigurationManager.AppSettings["GxmlTempletEncoding"].ToString();
                    string istrTempleteDir = ConfigurationManager.AppSettings["GxmlTempletPath"].ToString();
                    string istrSrcFile = ConfigurationManager.AppSettings["GxmlDataPath"].ToString()+"/XmlData"+context.Request.QueryString["classs"]+".xml";
                    string istrHtmlDir = ConfigurationManager.AppSettings["GxmlWritePath"].ToString()+"/" +  context.Request.QueryString["classs"];
                    string istrSaveFileName = ConfigurationManager.AppSettings["GxmlWriteName"].ToString();//生成文件名称
                    string istrSaveFileEx = ConfigurationManager.AppSettings["GxmlWriteTypes"].ToString() ;//生成文件扩展名
                    // istrData holds the site home template, listData the category list page and
                    // viewData the article page; each is filled in place by Replace.
                    StringBuilder istrData = new StringBuilder(File.ReadAllText(context.Server.MapPath(istrTempleteDir + "/index.html"), Encoding.GetEncoding(istrTempleteEncoding)));
                    StringBuilder listData = new StringBuilder(File.ReadAllText(context.Server.MapPath(istrTempleteDir + "/list.html"), Encoding.GetEncoding(istrTempleteEncoding)));
                    StringBuilder viewData = new StringBuilder(File.ReadAllText(context.Server.MapPath(istrTempleteDir + "/view.html"), Encoding.GetEncoding(istrTempleteEncoding)));
                    int pid;
                    int pNum;
                    string pagestr = "";
                    int indexRowB;
                    int indexRowE;
                    string pidstr;
                    // A missing data file ends the request before the output folder is created or
                    // any page is written.
                    if (!File.Exists(context.Server.MapPath(istrSrcFile)))
                    {
                        context.Response.Write("<script>alert('错误，数据不存在!');</script>"); return;
                    }
                    if (!Directory.Exists(context.Server.MapPath(istrHtmlDir)))
                    {
                        Directory.CreateDirectory(context.Server.MapPath(istrHtmlDir));//生成目录
                    }
                    // listItemStr is the markup for one list entry, which is copied and filled
                    // once per rendered item.
                    string listItemStr = File.ReadAllText(context.Server.MapPath(istrTempleteDir + "/lists.html"), Encoding.GetEncoding(istrTempleteEncoding));
					XmlDocument myxml = new XmlDocument();
                        myxml.Load(context.Server.MapPath("plugin/plugin.xml"));
                        XmlNode myroot1 = myxml.SelectSingleNode("plugins");
                        XmlNodeList myroot11 = myroot1.ChildNodes;
                        // Each plugin node maps a pluginLabel token to the file at pluginPath, and
                        // that file's text replaces every occurrence of the label in the article
                        // template. When the file is absent, the label stays in place.
                        foreach (XmlNode xn in myroot11)
                        {
                        if (File.Exists(context.Server.MapPath(xn.SelectSingleNode("pluginPath").InnerText)))
                            {
                                viewData.Replace(xn.SelectSingleNode("pluginLabel").InnerText, File.ReadAllText(context.Server.MapPath(xn.SelectSingleNode("pluginPath").InnerText), Encoding.GetEncoding(istrTempleteEncoding)));
                                
                            }
                        
                        }

                    // The category's own index link in the navigation gets class selected; the
                    // match is on exact text, so the template must contain this anchor exactly.
                    viewData.Replace("<li><a href=\"" + istrHtmlDir + "/index." + istrSaveFileEx + "\">", "<li class=\"selected\"><a href=\"" + istrHtmlDir + "/index." + istrSaveFileEx + "\">");
                    myxml.Load(context.Server.MapPath("plugin/class.xml"));
                    XmlNode root1 = myxml.SelectSingleNode("classes");
                    XmlNodeList root2 = root1.ChildNodes;
                    foreach (XmlNode xn in root2)
                    {
                        // Only a class node whose classid text equals classs supplies the name;
                        // with no match, $分类名称$ stays in both templates.
                        if (xn.SelectSingleNode("classid").InnerText == context.Request.QueryString["classs"])
                        {
                            listData.Replace("$分类名称$", xn.SelectSingleNode("classname").InnerText);
                            viewData.Replace("$分类名称$", xn.SelectSingleNode("classname").InnerText);
                        }

                    }
                    // The optional file plugin/class/{classs}data.html fills $分类数据$; when the file
                    // is absent the token is blanked.
                    if (File.Exists(context.Server.MapPath("plugin/class/" + context.Request.QueryString["classs"] + "data.html")))
                    {
                        listData.Replace("$分类数据$", File.ReadAllText(context.Server.MapPath("plugin/class/" + context.Request.QueryString["classs"] + "data.html"), Encoding.GetEncoding(istrTempleteEncoding)));
                        viewData.Replace("$分类数据$", File.ReadAllText(context.Server.MapPath("plugin/class/" + context.Request.QueryString["classs"] + "data.html"), Encoding.GetEncoding(istrTempleteEncoding)));
                    }
                    else
                    {
                        listData.Replace("$分类数据$", "");
                        viewData.Replace("$分类数据$", "");
                    }
                    listData.Replace("$分类ID$", context.Request.QueryString["classs"]);
                    viewData.Replace("$分类ID$", context.Request.QueryString["classs"]);
                    // viewString is a snapshot of the finished article template, reused with
                    // different values for each article.
                    string viewString = viewData.ToString();
                    
                    StringBuilder allhtmltourl = new StringBuilder("");//列表中文章路径
                    StringBuilder firstpage = new StringBuilder("");
                    StringBuilder allhtml = new StringBuilder("");//index文章路径
                   
                    myxml.Load(context.Server.MapPath(istrSrcFile));
                    XmlNode root = myxml.SelectSingleNode("channel");
                    XmlNodeList xnl = root.ChildNodes;
                    // Every child of channel counts as an item, so rows is the item count used for
                    // paging.
                    int rows = xnl.Count;
                    int istrConfigRows = System.Convert.ToInt32(ConfigurationManager.AppSettings["GxmlPages"].ToString());//文章每页设置
                    // A page size larger than the item count is cut down to it. With no items the
                    // size is kept, so zero items give pNum 0.
                    if (istrConfigRows > rows && rows > 0)
                    {
                        istrConfigRows = rows;
                    }

                    // pNum is the ceiling of rows over the page size: 23 items at 10 per page give
                    // 23 % 10 = 3, so pNum = 3. A page size of 0 throws DivideByZeroException,
                    // which the catch writes out.
                    if (rows % istrConfigRows > 0)
                    {
                        pNum = rows / istrConfigRows + 1;
                    }
                    else pNum = rows / istrConfigRows;
                    // A non-numeric Page throws FormatException, which the catch reports. A Page
                    // above pNum falls back to 0, the default run.
                    if (context.Request.QueryString["Page"] != null)
                        pid = System.Convert.ToInt32(context.Request.QueryString["Page"]);
                    else
                        pid = 0;
                    if (pid > pNum)
                        pid = 0;
                    // On the default run the pager links point to index{pNum-1} and index{pNum+1}.
                    // Page 1 has no previous link, and any other page links to pid-1 and pid+1.
                    // With one page or none, both are plain text.
                    if (pNum > 1)
                    {
                        if (!(pid > 0))
                        {
                            pagestr = "共" + pNum + "页 <a href=\"" + istrHtmlDir + "/index" + (pNum - 1) + "." + istrSaveFileEx + "\" target='_blank'>上一页</a> <a href=\"" + istrHtmlDir + "/index" + (pNum + 1) + "." + istrSaveFileEx + "\" target='_blank'>下一页</a>";
                        }
                        else {
                            if (pid == 1)
                            {
                                pagestr = "共" + pNum + "页 上一页 <a href=\"" + istrHtmlDir + "/index" + (pid + 1) + "." + istrSaveFileEx + "\" target='_blank'>下一页</a>";
                            }
                            else {
                                pagestr = "共" + pNum + "页 <a href=\"" + istrHtmlDir + "/index" + (pid - 1) + "." + istrSaveFileEx + "\" target='_blank'>上一页</a> <a href=\"" + istrHtmlDir + "/index" + (pid + 1) + "." + istrSaveFileEx + "\" target='_blank'>下一页</a>";
                            }
                        }
                    }
                    else {
                        pagestr = "共" + pNum + "页 上一页 下一页";
                    }
                    
                    // The rows to render are inclusive, from (pid-1)*n to pid*n-1, so page 2 of 23
                    // items at 10 per page covers items 10 to 19.
                    int rowNoB = (pid - 1) * istrConfigRows;
                    if (rowNoB < 0) rowNoB = 0;
                    int rowNoE = pid * istrConfigRows - 1;
                    if (rowNoE > rows) rowNoE = rows;
                    // The default run renders the last n items instead: with 23 rows and 10 per
                    // page, rowNoB = 13 and rowNoE = 23, which gives items 13 to 22.
                    if (!(pid > 0))
                    {
                        rowNoB = rows - istrConfigRows;
                        if (rowNoB < 0) rowNoB = 0;
                        rowNoE = rows;
                    }
                    int i = 0;
                    foreach (XmlNode xn in xnl)
                    {

                        // Insert at 0 reverses the order, so items later in the file come first in
                        // the list.
                        if (i >= rowNoB && i <= rowNoE)
                        {
                            // Items without an image get empty picture tokens; otherwise the URL
                            // and an img tag with the title as alt text are filled in. The summary
                            // is the description with its tags stripped by ParseTags and cut to
                            // 225 characters by getTdText.
                            if (xn.SelectSingleNode("image").InnerText == "")
                            { 
							allhtmltourl.Insert(0, listItemStr.Replace("$文章列表%标题$", "<a href=\"" + istrHtmlDir + "/" + istrSaveFileName + xn.SelectSingleNode("id").InnerText + "." + istrSaveFileEx + "\" target='_blank'>" + xn.SelectSingleNode("title").InnerText + "</a>").Replace("$文章列表%作者$", xn.SelectSingleNode("author").InnerText).Replace("$文章列表%图片$", "").Replace("$文章列表%图片img$", "").Replace("$文章列表%日期$", xn.SelectSingleNode("pubDate").InnerText).Replace("$文章列表%内容$", this.getTdText(ParseTags(xn.SelectSingleNode("description").InnerText), 225)));
							}
                            else
                            { allhtmltourl.Insert(0, listItemStr.Replace("$文章列表%标题$", "<a href=\"" + istrHtmlDir + "/" + istrSaveFileName + xn.SelectSingleNode("id").InnerText + "." + istrSaveFileEx + "\" target='_blank'>" + xn.SelectSingleNode("title").InnerText + "</a>").Replace("$文章列表%作者$", xn.SelectSingleNode("author").InnerText).Replace("$文章列表%图片$", xn.SelectSingleNode("image").InnerText).Replace("$文章列表%图片img$", "<img alt=\""+ xn.SelectSingleNode("title").InnerText +"\" src=\""+ xn.SelectSingleNode("image").InnerText+"\">").Replace("$文章列表%日期$", xn.SelectSingleNode("pubDate").InnerText).Replace("$文章列表%内容$", this.getTdText(ParseTags(xn.SelectSingleNode("description").InnerText), 225)));
							}
                            // Each rendered item gets its article page at
                            // {GxmlWriteName}{id}.{ext} in the category folder, overwriting any
                            // earlier file; items outside the range are not rewritten on this run.
                            File.WriteAllText(context.Server.MapPath(istrHtmlDir + "/" + istrSaveFileName + xn.SelectSingleNode("id").InnerText + "." + istrSaveFileEx), viewString.Replace("$文章ID$", xn.SelectSingleNode("id").InnerText).Replace("$文章标题$", xn.SelectSingleNode("title").InnerText).Replace("$文章作者$", xn.SelectSingleNode("author").InnerText).Replace("$文章日期$", xn.SelectSingleNode("pubDate").InnerText).Replace("$文章图片$", xn.SelectSingleNode("image").InnerText).Replace("$程序版本$", "<a href=\"http://www.gxml.example/\">GXML</a>").Replace("$文章内容$", xn.SelectSingleNode("description").InnerText), Encoding.GetEncoding(istrTempleteEncoding));
                            // firstpage collects the written article paths for the response.
                            firstpage.Append(istrHtmlDir + "/" + istrSaveFileName + xn.SelectSingleNode("id").InnerText + "." + istrSaveFileEx + "<br />");
						  }
                        // On the default run, allhtml collects the items of the last numbered
                        // page, with links relative to the category folder. With 23 rows, 10 per
                        // page and pNum 3, the range is items 20 to 29, so 20 to 22, while
                        // allhtmltourl holds 13 to 22.
                        if (!(pid > 0))
                        {
                             indexRowB = (pNum - 1) * istrConfigRows;
                             indexRowE = pNum * istrConfigRows - 1;
                            
                            if (i >= indexRowB && i <= indexRowE)
                            {
                                if (xn.SelectSingleNode("image").InnerText == "")
                                {
                                    allhtml.Insert(0, listItemStr.Replace("$文章列表%标题$", "<a href=\"" + istrSaveFileName + xn.SelectSingleNode("id").InnerText + "." + istrSaveFileEx + "\" target='_blank'>" + xn.SelectSingleNode("title").InnerText + "</a>").Replace("$文章列表%作者$", xn.SelectSingleNode("author").InnerText).Replace("$文章列表%图片$", "").Replace("$文章列表%图片img$", "").Replace("$文章列表%日期$", xn.SelectSingleNode("pubDate").InnerText).Replace("$文章列表%内容$", this.getTdText(ParseTags(xn.SelectSingleNode("description").InnerText), 225)));
                                }
                                else
                                { allhtml.Insert(0, listItemStr.Replace("$文章列表%标题$", "<a href=\"" + istrSaveFileName + xn.SelectSingleNode("id").InnerText + "." + istrSaveFileEx + "\" target='_blank'>" + xn.SelectSingleNode("title").InnerText + "</a>").Replace("$文章列表%作者$", xn.SelectSingleNode("author").InnerText).Replace("$文章列表%图片$", xn.SelectSingleNode("image").InnerText).Replace("$文章列表%图片img$", "<img alt=\"" + xn.SelectSingleNode("title").InnerText + "\" src=\"" + xn.SelectSingleNode("image").InnerText + "\">").Replace("$文章列表%日期$", xn.SelectSingleNode("pubDate").InnerText).Replace("$文章列表%内容$", this.getTdText(ParseTags(xn.SelectSingleNode("description").InnerText), 225)));
                                }
                            }
                        }
                        i++;

                    }
                    
                // Output is written only if list.html contains $程序版本$. Otherwise the request ends
                // with a notice, and the article pages written above remain.
                if(!(listData.ToString().IndexOf("$程序版本$") < 0 ))
                {
					 istrData.Replace("$程序版本$", "<a href=\"http://www.gxml.example/\" target='_blank'>GXML</a>");
                // The default run lists allhtml, while a numbered page lists allhtmltourl.
                if (!(pid > 0))
                { listData.Replace("$文章列表$", allhtml.ToString()).Replace("$列表分页$", pagestr).Replace("$程序版本$", "<a href=\"http://www.gxml.example/\" target='_blank'>GXML</a>"); }
                else{ listData.Replace("$文章列表$", allhtmltourl.ToString()).Replace("$列表分页$", pagestr).Replace("$程序版本$", "<a href=\"http://www.gxml.example/\" target='_blank'>GXML</a>"); }
               
                // plugin/class{classs}.html receives allhtmltourl, the entries whose links include
                // the category folder.
                File.WriteAllText(context.Server.MapPath("plugin/class" + context.Request.QueryString["classs"] + ".html"), allhtmltourl.ToString(), Encoding.GetEncoding(istrTempleteEncoding));
                // Plugin labels are applied to the home and list templates only now, after their
                // own tokens are filled, using the same plugin.xml mapping as the article pages.
                myxml.Load(context.Server.MapPath("plugin/plugin.xml"));
                    XmlNode myroot = myxml.SelectSingleNode("plugins");
                    XmlNodeList myroots = myroot.ChildNodes;
                    foreach (XmlNode xn in myroots)
                    {
                        if (File.Exists(context.Server.MapPath(xn.SelectSingleNode("pluginPath").InnerText)))
                        {
                            istrData.Replace(xn.SelectSingleNode("pluginLabel").InnerText, File.ReadAllText(context.Server.MapPath(xn.SelectSingleNode("pluginPath").InnerText), Encoding.GetEncoding(istrTempleteEncoding)));
                            listData.Replace(xn.SelectSingleNode("pluginLabel").InnerText, File.ReadAllText(context.Server.MapPath(xn.SelectSingleNode("pluginPath").InnerText), Encoding.GetEncoding(istrTempleteEncoding)));
                          
                        }

                    }
                    listData.Replace("<li><a href=\"" + istrHtmlDir + "/index." + istrSaveFileEx + "\">", "<li class=\"selected\"><a href=\"" + istrHtmlDir + "/index." + istrSaveFileEx + "\">");
                    // pid was already reset to 0 when above pNum, so the else branch is the
                    // default run, which also writes the filled home template to the site root as
                    // /index.{ext}.
                    if (!(pid > pNum || pid <= 0))
                    {
                        pidstr = "index" + pid;
                    }
                    else { pidstr = "index";
                        File.WriteAllText(context.Server.MapPath("/" + pidstr + "." + istrSaveFileEx), istrData.ToString(), Encoding.GetEncoding(istrTempleteEncoding));
                        context.Response.Write( "/" + pidstr + "." + istrSaveFileEx + "<br />");
                    }
                // The list page goes to index{pid} in the category folder, or to index on the
                // default run.
                File.WriteAllText(context.Server.MapPath( istrHtmlDir +"/"+ pidstr + "." + istrSaveFileEx), listData.ToString(), Encoding.GetEncoding(istrTempleteEncoding));
                context.Response.Write(istrHtmlDir +"/"+ pidstr + "." + istrSaveFileEx + "<br />");
                // The default run also copies the list to index{pNum}, so the last numbered page
                // exists, and writes the home template to index{pNum+1}, the target of the default
                // pager's next link.
                if (!(pid > 0))
                {
                    File.WriteAllText(context.Server.MapPath(istrHtmlDir + "/index" + pNum + "." + istrSaveFileEx), listData.ToString(), Encoding.GetEncoding(istrTempleteEncoding));
                    File.WriteAllText(context.Server.MapPath(istrHtmlDir + "/index" + (pNum + 1) + "." + istrSaveFileEx), istrData.ToString(), Encoding.GetEncoding(istrTempleteEncoding));
                    context.Response.Write(istrHtmlDir + "/index" + pNum + "." + istrSaveFileEx + "<br />");
                    context.Response.Write(firstpage);
                    context.Response.Write("<a href=\"" + istrHtmlDir + "/" + pidstr + "." + istrSaveFileEx + "\">文章</a> <a href=\"/" + pidstr + "." + istrSaveFileEx + "\">网站首页</a>");
                    
                }
                else {
                    context.Response.Write(firstpage);
                    context.Response.Write("<a href=\"" + istrHtmlDir + "/" + pidstr + "." + istrSaveFileEx + "\">文章</a>");
                }

                }else{context.Response.Write("请在模板中加入标签：$程序版本$"); return;}
                }
                catch (Exception exp)
                {
                    // Any failure, such as a missing template, a bad setting or malformed XML,
                    // writes only the exception message; files written before it stay.
                    context.Response.Write(exp.Message);
                }
            }
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler for each request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Unlike the page's version, this one does not accept null; the caller has already
        /// rejected a missing classs before calling it.
        /// </summary>
        private static bool IsPathSegment(string value)
        {
            return value.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && value != "." && value != "..";
        }
        /// <summary>
        /// Removes everything from each &lt; to the next &gt;, so markup is dropped but entities
        /// such as &amp;amp; stay.
        /// </summary>
        public static string ParseTags(string HTMLStr)
        {
            return Regex.Replace(HTMLStr, @"<[^>]*>", "");
        }
        /// <summary>
        /// Returns str unchanged when it is at most reLenth characters long; longer text becomes
        /// its first reLenth characters plus ..., so 300 characters at 225 give 228.
        /// </summary>
        public string getTdText(string str, int reLenth)
        {
            if (str.Length <= reLenth)
                return str;
            else
                return str.Substring(0, reLenth) + "...";
        }
    }
}
