/*
 * Handles admin actions for a logged-in session, chosen by the query value "a". The actions are:
 * changing the stored password hash for the session's user in Gxml.config, renaming or deleting a
 * category in plugin/class.xml, deleting an article from a category's XML data file along with its
 * generated page, and editing or deleting a custom entry in plugin/diyin.xml. Each category or
 * custom-entry change saves its XML file, reloads it and regenerates HTML fragments, then rebuilds
 * plugin/plugin.xml by concatenating plugin.html, classs.html and diyins.html, so those three
 * files must exist. XPathLiteral quotes request values before they enter XPath filters, and
 * IsInsideFolder keeps the article paths inside their configured folders. Results reach the
 * browser as small scripts that show an alert and then navigate.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.SessionState;
using System.Xml;
using System.Configuration;
using System.Web.Caching;
using System.Web.Security;
using System.IO;

namespace GXML
{
    public class Gconfigin : IHttpHandler, IReadOnlySessionState, IRequiresSessionState
    {
        /// <summary>
        /// Without a "Username" session value the request is redirected to the login page and
        /// nothing else runs. Otherwise the "config" branch is tested on its own, and the other
        /// actions form one if/else-if chain. An unknown action, or a known one missing its id
        /// parameter, writes nothing beyond the content type.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/html";
            if (context.Session["Username"] == null)
            {
                context.Response.Redirect("Glogin.aspx");
            }
            else
            {
                String UserName, UserPassWord;
                if (context.Request.QueryString["a"] == "config")
                {
                    // Password entries are /appSettings/add elements whose "key" attribute is a
                    // user name and whose "value" attribute holds the hash.
                    String XmlCfg = context.Server.MapPath("Gxml.config");
                    XmlDocument MyDocument = new XmlDocument();
                    MyDocument.Load(XmlCfg);
                    XmlNodeList MyNodeList = MyDocument.SelectNodes("/appSettings/add");
                    // Only the signed-in user's own entry can be changed: Gconfigkey must equal
                    // the session's user name, otherwise an error alert is returned and nothing is
                    // saved.
                    if (context.Request.QueryString["Gconfigkey"] == (string)context.Session["Username"])
                    {
                        UserName = context.Request.QueryString["Gconfigkey"];
                        if (!string.IsNullOrEmpty(context.Request.QueryString["GconfigText"]))
                        {
                            // The new password from GconfigText is stored as the hex MD5 digest
                            // produced by FormsAuthentication, replacing whatever the value
                            // attribute held.
                            UserPassWord = FormsAuthentication.HashPasswordForStoringInConfigFile(context.Request.QueryString["GconfigText"], "MD5");
                            foreach (XmlNode myNode in MyNodeList)
                            {
                                // Every entry whose key matches is updated. On each match the
                                // session is emptied, which forces a new login, and a success
                                // script is written, so duplicate keys would produce repeated
                                // alerts. If no key matches, the file is still saved unchanged and
                                // the response carries no script.
                                if (UserName == myNode.Attributes["key"].InnerXml)
                                {
                                    myNode.Attributes["value"].Value = UserPassWord;
                                    context.Session["Username"] = null;
                                    context.Session.RemoveAll();
                                    context.Response.Write("<script>alert('操作成功！');window.location.href ='Glogin.aspx'</script>");
                                }
                            }
                            // Saving after the loop writes all matching entries in a single save.
                            MyDocument.Save(XmlCfg);
                        }
                        else
                        { context.Response.Write("<script>alert('错误！此设置不能为空！');window.history.back(-1);</script>"); return; }
                    }
                    else
                    { context.Response.Write("<script>alert('错误！没有此项设置！');window.history.back(-1);</script>"); return; }
                }
                if (context.Request.QueryString["a"] == "editclass")
                {
                    if (context.Request.QueryString["classoid"] != null)
                    {
                        XmlDocument MyDocument = new XmlDocument();
                        MyDocument.Load(context.Server.MapPath("plugin/class.xml"));
                        // classoid goes through XPathLiteral, so a value such as 3 becomes the
                        // string literal '3' and the filter compares the classid element's text to
                        // it.
                        XmlNodeList MyNodeList = MyDocument.SelectNodes("classes/class[classid=" + XPathLiteral(context.Request.QueryString["classoid"]) + "]");
                        XmlNode MyNode = MyNodeList.Item(0);
                        if (MyNode == null) { context.Response.Write("<script>alert('错误，数据不存在!');window.history.back(-1);</script>"); return; }
                        // Only the display name changes; the class id, which also names the
                        // category's generated folder and plugin label, stays as it was.
                        MyNode["classname"].InnerText = context.Request.Form["classname"];
                        MyDocument.Save(context.Server.MapPath("plugin/class.xml"));
                        // These app settings are read with ToString, so each must be present in
                        // the configuration, or the call throws after class.xml has already been
                        // saved.
                        String GxmlTempletEncoding = ConfigurationManager.AppSettings["GxmlTempletEncoding"].ToString();
                        String GxmlWritePath = ConfigurationManager.AppSettings["GxmlWritePath"].ToString() + "/";
                        String GxmlWriteTypes = ConfigurationManager.AppSettings["GxmlWriteTypes"].ToString();
                        //生成文件
                        StringBuilder navigation = new StringBuilder("");
                        StringBuilder classoption = new StringBuilder("");
                        StringBuilder classs = new StringBuilder("");

                        // The document is reloaded from disk so the fragments are built from
                        // exactly what was just saved.
                        MyDocument.Load(context.Server.MapPath("plugin/class.xml"));
                        XmlNode MyNode1 = MyDocument.SelectSingleNode("classes");
                        XmlNodeList MyNodeList1 = MyNode1.ChildNodes;
                        // Each category appends one entry to three fragments. For classid 3,
                        // classname News, GxmlWritePath /html and GxmlWriteTypes html, navigation
                        // gets <li><a href="/html/3/index.html">News</a></li> and classoption gets
                        // <option value="3">News</option>. classs gets a plugin element with path
                        // plugin/class3.html and a label made of the id between dollar signs.
                        // Every child of classes is expected to have classid and classname
                        // elements.
                        foreach (XmlNode MyNode2 in MyNodeList1)
                        {
                            navigation.Append("<li><a href=\"" + GxmlWritePath + MyNode2.SelectSingleNode("classid").InnerText + "/index." + GxmlWriteTypes + "\">" + MyNode2.SelectSingleNode("classname").InnerText + "</a></li>");
                            classoption.Append("<option value=\"" + MyNode2.SelectSingleNode("classid").InnerText + "\">" + MyNode2.SelectSingleNode("classname").InnerText + "</option>");
                            // SecurityElement.Escape turns characters such as & and < in the name
                            // into XML entities, since this fragment is later spliced into
                            // plugin.xml.
                            classs.Append("<plugin><pluginName>" + System.Security.SecurityElement.Escape(MyNode2.SelectSingleNode("classname").InnerText) + "</pluginName><pluginPath>plugin/class" + MyNode2.SelectSingleNode("classid").InnerText + ".html</pluginPath><pluginLabel>$分类" + MyNode2.SelectSingleNode("classid").InnerText + "$</pluginLabel><pluginVer>N/A</pluginVer></plugin>");
                        }
                        // The select element gets an empty-value placeholder option ahead of the
                        // category options.
                        System.IO.File.WriteAllText(context.Server.MapPath("plugin/classoption.html"), "<select name=\"classs\" id=\"classs\"><option value=\"\">请选择分类</option>" + classoption.ToString() + "</select>", System.Text.Encoding.GetEncoding(GxmlTempletEncoding));
                        System.IO.File.WriteAllText(context.Server.MapPath("plugin/navigation.html"), navigation.ToString(), System.Text.Encoding.GetEncoding(GxmlTempletEncoding));
                        // classs.html must be written before the next statement, because
                        // plugin.xml is assembled by reading it back from disk.
                        System.IO.File.WriteAllText(context.Server.MapPath("plugin/classs.html"), classs.ToString(), System.Text.Encoding.GetEncoding(GxmlTempletEncoding));
                        String plugin = context.Server.MapPath("plugin/plugin.xml");
                        // plugin.xml is the XML declaration plus a plugins root wrapping the
                        // contents of plugin.html, classs.html and diyins.html in that order, all
                        // read and written with the GxmlTempletEncoding encoding.
                        System.IO.File.WriteAllText(plugin, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plugins>" + System.IO.File.ReadAllText(context.Server.MapPath("plugin/plugin.html"), System.Text.Encoding.GetEncoding(GxmlTempletEncoding)) + System.IO.File.ReadAllText(context.Server.MapPath("plugin/classs.html"), System.Text.Encoding.GetEncoding(GxmlTempletEncoding)) + System.IO.File.ReadAllText(context.Server.MapPath("plugin/diyins.html"), System.Text.Encoding.GetEncoding(GxmlTempletEncoding)) + "</plugins>", System.Text.Encoding.GetEncoding(GxmlTempletEncoding));
                        context.Response.Write("<script>alert('分类修改成功!');window.location.href ='Gmclasslist.aspx'</script>");
                    }
                }
                else if (context.Request.QueryString["a"] == "delclass")
                {
                    if (context.Request.QueryString["classoid"] != null)
                    {
                        XmlDocument MyDocument = new XmlDocument();
                        MyDocument.Load(context.Server.MapPath("plugin/class.xml"));
                        XmlNodeList MyNodeList = MyDocument.SelectNodes("classes/class[classid=" + XPathLiteral(context.Request.QueryString["classoid"]) + "]");
                        XmlNode MyNode = MyNodeList.Item(0);
                        if (MyNode == null) { context.Response.Write("<script>alert('错误，数据不存在!');window.history.back(-1);</script>"); return; }
                        // Removing the node drops the category from class.xml. The loop below then
                        // regenerates the same three fragments and plugin.xml as the rename
                        // branch, now without it.
                        MyNode.ParentNode.RemoveChild(MyNode);
                        MyDocument.Save(context.Server.MapPath("plugin/class.xml"));
                        String GxmlTempletEncoding = ConfigurationManager.AppSettings["GxmlTempletEncoding"].ToString();
                        String GxmlWritePath = ConfigurationManager.AppSettings["GxmlWritePath"].ToString() + "/";
                        String GxmlWriteTypes = ConfigurationManager.AppSettings["GxmlWriteTypes"].ToString();
                        //生成文件
                        StringBuilder navigation = new StringBuilder("");
                        StringBuilder classoption = new StringBuilder("");
                        StringBuilder classs = new StringBuilder("");

                        MyDocument.Load(context.Server.MapPath("plugin/class.xml"));
                        XmlNode MyNode1 = MyDocument.SelectSingleNode("classes");
                        XmlNodeList MyNodeList1 = MyNode1.ChildNodes;
                        foreach (XmlNode MyNode2 in MyNodeList1)
                        {
                            navigation.Append("<li><a href=\"" + GxmlWritePath + MyNode2.SelectSingleNode("classid").InnerText + "/index." + GxmlWriteTypes + "\">" + MyNode2.SelectSingleNode("classname").InnerText + "</a></li>");
                            classoption.Append("<option value=\"" + MyNode2.SelectSingleNode("classid").InnerText + "\">" + MyNode2.SelectSingleNode("classname").InnerText + "</option>");
                            classs.Append("<plugin><pluginName>" + System.Security.SecurityElement.Escape(MyNode2.SelectSingleNode("classname").InnerText) + "</pluginName><pluginPath>plugin/class" + MyNode2.SelectSingleNode("classid").InnerText + ".html</pluginPath><pluginLabel>$分类" + MyNode2.SelectSingleNode("classid").InnerText + "$</pluginLabel><pluginVer>N/A</pluginVer></plugin>");
                        }
                        System.IO.File.WriteAllText(context.Server.MapPath("plugin/classoption.html"), "<select name=\"classs\" id=\"classs\"><option value=\"\">请选择分类</option>" + classoption.ToString() + "</select>", System.Text.Encoding.GetEncoding(GxmlTempletEncoding));
                        System.IO.File.WriteAllText(context.Server.MapPath("plugin/navigation.html"), navigation.ToString(), System.Text.Encoding.GetEncoding(GxmlTempletEncoding));
                        System.IO.File.WriteAllText(context.Server.MapPath("plugin/classs.html"), classs.ToString(), System.Text.Encoding.GetEncoding(GxmlTempletEncoding));
                        String plugin = context.Server.MapPath("plugin/plugin.xml");
                        System.IO.File.WriteAllText(plugin, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plugins>" + System.IO.File.ReadAllText(context.Server.MapPath("plugin/plugin.html"), System.Text.Encoding.GetEncoding(GxmlTempletEncoding)) + System.IO.File.ReadAllText(context.Server.MapPath("plugin/classs.html"), System.Text.Encoding.GetEncoding(GxmlTempletEncoding)) + System.IO.File.ReadAllText(context.Server.MapPath("plugin/diyins.html"), System.Text.Encoding.GetEncoding(GxmlTempletEncoding)) + "</plugins>", System.Text.Encoding.GetEncoding(GxmlTempletEncoding));
                        context.Response.Write("<script>alert('删除分类成功!');window.location.href ='Gmclasslist.aspx'</script>");
                    }
                }
                else if (context.Request.QueryString["a"] == "delaxml")
                {
                    if (context.Request.QueryString["classid"] != null)
                    {
                        // The data file is named from classid: GxmlDataPath /data and classid 5
                        // give /data/XmlData5.xml. With aid 12, GxmlWriteName art and type html,
                        // the generated page is GxmlWritePath/5/art12.html.
                        String GxmlDataPath = ConfigurationManager.AppSettings["GxmlDataPath"].ToString() + "/XmlData" + context.Request.QueryString["classid"] + ".xml";
                        String GxmlWritePath = ConfigurationManager.AppSettings["GxmlWritePath"].ToString() + "/" + context.Request.QueryString["classid"];
                        String GxmlWriteName = ConfigurationManager.AppSettings["GxmlWriteName"].ToString();
                        String GxmlWriteTypes = ConfigurationManager.AppSettings["GxmlWriteTypes"].ToString();
                        String DataFolder = context.Server.MapPath(ConfigurationManager.AppSettings["GxmlDataPath"].ToString());
                        String WriteFolder = context.Server.MapPath(ConfigurationManager.AppSettings["GxmlWritePath"].ToString());
                        // Both mapped paths must resolve inside their configured folders before
                        // anything is loaded or deleted. Values whose .. segments climb out of
                        // those folders get a generic error alert instead.
                        if (!IsInsideFolder(DataFolder, context.Server.MapPath(GxmlDataPath)) || !IsInsideFolder(WriteFolder, context.Server.MapPath(GxmlWritePath + "/" + GxmlWriteName + context.Request.QueryString["aid"] + "." + GxmlWriteTypes)))
                        { context.Response.Write("<script>alert('错误！');window.history.back(-1);</script>"); return; }
                        XmlDocument MyDocument = new XmlDocument();
                        MyDocument.Load(context.Server.MapPath(GxmlDataPath));
                        // The article is found by its id child element within channel/item; if
                        // none matches, the data file and page are left untouched.
                        XmlNodeList MyNodeList = MyDocument.SelectNodes("channel/item[id=" + XPathLiteral(context.Request.QueryString["aid"]) + "]");
                        XmlNode MyNode = MyNodeList.Item(0);
                        if (MyNode == null) { context.Response.Write("<script>alert('错误，数据不存在!');window.history.back(-1);</script>"); return; }
                        MyNode.ParentNode.RemoveChild(MyNode);
                        MyDocument.Save(context.Server.MapPath(GxmlDataPath));
                        // The generated page is deleted after the data file is saved; File.Delete
                        // does not throw when the file is already gone.
                        System.IO.File.Delete(context.Server.MapPath(GxmlWritePath + "/" + GxmlWriteName + context.Request.QueryString["aid"] + "." + GxmlWriteTypes));
                        // JavaScriptStringEncode escapes classid and page so they stay inside the
                        // single-quoted script string of the redirect URL.
                        context.Response.Write("<script>alert('删除文章成功!');window.location.href ='Gmlists.aspx?classid=" + HttpUtility.JavaScriptStringEncode(context.Request.QueryString["classid"]) + "&page=" + HttpUtility.JavaScriptStringEncode(context.Request.QueryString["page"]) + "'</script>");
                    }
                }
                else if (context.Request.QueryString["a"] == "editdiyin")
                {
                    if (context.Request.QueryString["diyinid"] != null)
                    {
                        XmlDocument MyDocument = new XmlDocument();
                        MyDocument.Load(context.Server.MapPath("plugin/diyin.xml"));
                        XmlNodeList MyNodeList = MyDocument.SelectNodes("diyins/diyin[diyinid=" + XPathLiteral(context.Request.QueryString["diyinid"]) + "]");
                        XmlNode MyNode = MyNodeList.Item(0);
                        if (MyNode == null) { context.Response.Write("<script>alert('错误，数据不存在!');window.history.back(-1);</script>"); return; }
                        // The indexer returns the first child element of that name, so each of
                        // these seven elements must already exist in the entry. Their values are
                        // copied from the posted form as given.
                        MyNode["TempletPath"].InnerText = context.Request.Form["TempletPath"];
                        MyNode["classid"].InnerText = context.Request.Form["classid"];
                        MyNode["StarNodes"].InnerText = context.Request.Form["StarNodes"];
                        MyNode["EndNodes"].InnerText = context.Request.Form["EndNodes"];
                        MyNode["WritePath"].InnerText = context.Request.Form["WritePath"];
                        MyNode["Tnumber"].InnerText = context.Request.Form["Tnumber"];
                        MyNode["Cnumber"].InnerText = context.Request.Form["Cnumber"];
                        MyDocument.Save(context.Server.MapPath("plugin/diyin.xml"));
                        String GxmlTempletEncoding = ConfigurationManager.AppSettings["GxmlTempletEncoding"].ToString();
                        //生成文件
                        StringBuilder diyins = new StringBuilder("");

                        // The file is reloaded so diyins.html reflects the saved edit. Each
                        // entry's plugin element uses a fixed name prefix plus diyinid, takes its
                        // path from WritePath and takes its label from pluginLabel, which this
                        // branch never changes.
                        MyDocument.Load(context.Server.MapPath("plugin/diyin.xml"));
                        XmlNode MyNode1 = MyDocument.SelectSingleNode("diyins");
                        XmlNodeList MyNodeList1 = MyNode1.ChildNodes;
                        foreach (XmlNode MyNode2 in MyNodeList1)
                        {
                            diyins.Append("<plugin><pluginName>自定义分类调用" + MyNode2.SelectSingleNode("diyinid").InnerText + "</pluginName><pluginPath>" + MyNode2.SelectSingleNode("WritePath").InnerText + "</pluginPath><pluginLabel>" + MyNode2.SelectSingleNode("pluginLabel").InnerText + "</pluginLabel><pluginVer>N/A</pluginVer></plugin>");
                        }
                        System.IO.File.WriteAllText(context.Server.MapPath("plugin/diyins.html"), diyins.ToString(), System.Text.Encoding.GetEncoding(GxmlTempletEncoding));
                        String plugin = context.Server.MapPath("plugin/plugin.xml");
                        // This is the same plugin.xml assembly as the category branches. Here
                        // classs.html is only read, and diyins.html must be written first for the
                        // new entries to appear.
                        System.IO.File.WriteAllText(plugin, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plugins>" + System.IO.File.ReadAllText(context.Server.MapPath("plugin/plugin.html"), System.Text.Encoding.GetEncoding(GxmlTempletEncoding)) + System.IO.File.ReadAllText(context.Server.MapPath("plugin/classs.html"), System.Text.Encoding.GetEncoding(GxmlTempletEncoding)) + System.IO.File.ReadAllText(context.Server.MapPath("plugin/diyins.html"), System.Text.Encoding.GetEncoding(GxmlTempletEncoding)) + "</plugins>", System.Text.Encoding.GetEncoding(GxmlTempletEncoding));
                        context.Response.Write("<script>alert('修改成功!');window.location.href ='Gdiyins.aspx'</script>");
                    }
                }
                else if (context.Request.QueryString["a"] == "deldiyin")
                {
                    if (context.Request.QueryString["diyinid"] != null)
                    {
                        XmlDocument MyDocument = new XmlDocument();
                        MyDocument.Load(context.Server.MapPath("plugin/diyin.xml"));
                        XmlNodeList MyNodeList = MyDocument.SelectNodes("diyins/diyin[diyinid=" + XPathLiteral(context.Request.QueryString["diyinid"]) + "]");
                        XmlNode MyNode = MyNodeList.Item(0);
                        if (MyNode == null) { context.Response.Write("<script>alert('错误，数据不存在!');window.history.back(-1);</script>"); return; }
                        // Deleting the entry and rebuilding diyins.html and plugin.xml follows the
                        // same steps as the edit branch above.
                        MyNode.ParentNode.RemoveChild(MyNode);
                        MyDocument.Save(context.Server.MapPath("plugin/diyin.xml"));
                        String GxmlTempletEncoding = ConfigurationManager.AppSettings["GxmlTempletEncoding"].ToString();
                        //生成文件
                        StringBuilder diyins = new StringBuilder("");

                        MyDocument.Load(context.Server.MapPath("plugin/diyin.xml"));
                        XmlNode MyNode1 = MyDocument.SelectSingleNode("diyins");
                        XmlNodeList MyNodeList1 = MyNode1.ChildNodes;
                        foreach (XmlNode MyNode2 in MyNodeList1)
                        {
                            diyins.Append("<plugin><pluginName>自定义分类调用" + MyNode2.SelectSingleNode("diyinid").InnerText + "</pluginName><pluginPath>" + MyNode2.SelectSingleNode("WritePath").InnerText + "</pluginPath><pluginLabel>" + MyNode2.SelectSingleNode("pluginLabel").InnerText + "</pluginLabel><pluginVer>N/A</pluginVer></plugin>");
                        }
                        System.IO.File.WriteAllText(context.Server.MapPath("plugin/diyins.html"), diyins.ToString(), System.Text.Encoding.GetEncoding(GxmlTempletEncoding));
                        String plugin = context.Server.MapPath("plugin/plugin.xml");
                        System.IO.File.WriteAllText(plugin, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plugins>" + System.IO.File.ReadAllText(context.Server.MapPath("plugin/plugin.html"), System.Text.Encoding.GetEncoding(GxmlTempletEncoding)) + System.IO.File.ReadAllText(context.Server.MapPath("plugin/classs.html"), System.Text.Encoding.GetEncoding(GxmlTempletEncoding)) + System.IO.File.ReadAllText(context.Server.MapPath("plugin/diyins.html"), System.Text.Encoding.GetEncoding(GxmlTempletEncoding)) + "</plugins>", System.Text.Encoding.GetEncoding(GxmlTempletEncoding));
                        context.Response.Write("<script>alert('删除成功!');window.location.href ='Gdiyins.aspx'</script>");
                    }
                }
            }
        }

        /// <summary>
        /// Both paths are made absolute with GetFullPath, which resolves . and .. segments, and the
        /// base gets exactly one trailing separator. That way a sibling like C:\data2\a.xml is not
        /// accepted for base C:\data. The prefix test ignores case. A path equal to the base folder
        /// itself fails, because it lacks the trailing separator.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string filePath)
        {
            string root = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(filePath).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Builds an XPath string literal that matches the raw value exactly, since XPath 1.0 has
        /// no escape sequence inside literals. Null is treated as empty and gives ''. abc gives
        /// 'abc' and it's gives "it's". A value holding both quote kinds, such as a'b"c, is split
        /// at each apostrophe into concat('a',"'",'b"c').
        /// </summary>
        private static string XPathLiteral(string value)
        {
            if (value == null) value = "";
            if (!value.Contains("'")) return "'" + value + "'";
            if (!value.Contains("\"")) return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for each request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
