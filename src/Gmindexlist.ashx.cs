/*
 * Regenerates the article list fragments described in plugin/diyin.xml. For each diyins child
 * whose TempletPath file exists, ProcessRequest reads that template and loads that child's
 * category data file. It picks a window of items counted back from the last one, fills the
 * template's placeholders once per item and writes the joined result to the child's WritePath. A
 * progress line is written per entry, and when a classs query value is present it finishes by
 * redirecting to Gmpagelist.ashx. getTdText shortens titles and descriptions, and ParseTags strips
 * tags from descriptions first.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Xml;
using System.Configuration;
using System.Text;
using System.Text.RegularExpressions;

namespace GXML
{
    /// <summary>
    /// Gmindexlist 的摘要说明
    /// </summary>
    public class Gmindexlist : IHttpHandler, IReadOnlySessionState
    {

        /// <summary>
        /// Any exception from config, file or XML access is caught below and its message written,
        /// which also stops processing of the remaining entries.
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
                try
                {
                    //操作对象
                    string gxmlTempletEncoding = ConfigurationManager.AppSettings["GxmlTempletEncoding"].ToString();
                    string gxmlTempletPath = ConfigurationManager.AppSettings["GxmlTempletPath"].ToString();
                    // The XmlData prefix is folded in here, so appending a classid and .xml yields
                    // the data file name, e.g. XmlData3.xml.
                    string gxmlDataPath = ConfigurationManager.AppSettings["GxmlDataPath"].ToString() + "/XmlData";
                    string gxmlWritePath = ConfigurationManager.AppSettings["GxmlWritePath"].ToString();
                    string gxmlWriteName = ConfigurationManager.AppSettings["GxmlWriteName"].ToString();
                    string gxmlWriteTypes = ConfigurationManager.AppSettings["GxmlWriteTypes"].ToString();
                    // One builder is shared by all entries and is emptied after each write, so an
                    // entry's output never carries items from the entry before.
                    StringBuilder sbInsert = new StringBuilder("");//插入内容构造器
                    XmlDocument GxmlDoc = new XmlDocument();

                    // The same XmlDocument is later reloaded with each category's data file; the
                    // diyins node and its child list are taken before that happens.
                    GxmlDoc.Load(context.Server.MapPath("plugin/diyin.xml"));//读取该分类下的数据
                    // 栏目产生
                    XmlNode GxmlNode = GxmlDoc.SelectSingleNode("diyins");//查找<diyins>
                    XmlNodeList GxmlNodes = GxmlNode.ChildNodes;//获取diyins的所有子节点
                    // An entry whose template file is missing is skipped with no progress line.
                    foreach (XmlNode GxmlXmlNode in GxmlNodes)
                    {
                        //存在该模板才执行。
                        if (System.IO.File.Exists(context.Server.MapPath(GxmlXmlNode.SelectSingleNode("TempletPath").InnerText)))
                        {

                            string GxmlAllText = System.IO.File.ReadAllText(context.Server.MapPath(GxmlXmlNode.SelectSingleNode("TempletPath").InnerText), System.Text.Encoding.GetEncoding(gxmlTempletEncoding));
                            //读取该分类的数据文件
                            GxmlDoc.Load(context.Server.MapPath(gxmlDataPath + GxmlXmlNode.SelectSingleNode("classid").InnerText + ".xml"));//读取该分类下的数据
                            XmlNode root = GxmlDoc.SelectSingleNode("channel");//查找<channel>
                            // Positions are counted from the end. With 10 items lastIndex is 9, so
                            // StarNodes 4 and EndNodes 0 give top 5 and bottom 9, the last five
                            // items. A larger StarNodes reaches further back, and a top below zero
                            // simply starts at the first item.
                            XmlNodeList xnl = root.ChildNodes;//获取channel的所有子节点
                            // 从文件尾部开始读
                            int lastIndex = xnl.Count - 1;
                            // 开始位置（System.Int32.Parse在将数字的字符串表示形式转换为它的等效 32 位有符号整数。
                            int top = lastIndex - int.Parse(GxmlXmlNode.SelectSingleNode("StarNodes").InnerText);
                            //结束位置
                            int bottom = lastIndex - int.Parse(GxmlXmlNode.SelectSingleNode("EndNodes").InnerText);
                            // 标题字符长度
                            int intTitle = int.Parse(GxmlXmlNode.SelectSingleNode("Tnumber").InnerText);
                            // A Tnumber of 1 or less, including 0 or a negative value, is replaced
                            // by 225 characters; a non-numeric value makes int.Parse throw.
                            if (!(intTitle > 1))
                            {
                                intTitle = 225;
                            }
                            int intContent = int.Parse(GxmlXmlNode.SelectSingleNode("Cnumber").InnerText);
                            // Cnumber follows the same rule for the description length.
                            if (!(intContent > 1))
                            {
                                intContent = 225;
                            }

                            //计数用
                            int intIndex = 0;
                            // 测试写信息
                            context.Response.Write(GxmlXmlNode.SelectSingleNode("pluginLabel").InnerText + "--" + xnl.Count + "--" + top + "--" + bottom + "--" + GxmlXmlNode.SelectSingleNode("TempletPath").InnerText + "--" + GxmlXmlNode.SelectSingleNode("WritePath").InnerText + "--");
                            foreach (XmlNode xn in xnl)   //遍历所有节点
                            {
                                
                                // Both ends are inclusive, so top 5 and bottom 9 take five items.
                                // If bottom is below top, nothing is taken and an empty file is
                                // written.
                                if (intIndex >= top && intIndex <= bottom)
                                {
                                    // When image is empty, both image placeholders become empty
                                    // strings, so the output carries no image markup.
                                    if (xn.SelectSingleNode("image").InnerText == "")
                                    {
                                        // Insert at position 0 prepends, so the written list runs
                                        // in reverse document order: the last item in the data
                                        // file comes first. The link is
                                        // gxmlWritePath/classid/GxmlWriteName plus id and the
                                        // GxmlWriteTypes extension. The title is cut by getTdText,
                                        // and the description has its tags removed by ParseTags
                                        // before it is cut.
                                        sbInsert.Insert(0, GxmlAllText.Replace("$文章列表%URL$", gxmlWritePath + "/" + GxmlXmlNode.SelectSingleNode("classid").InnerText + "/" + gxmlWriteName + xn.SelectSingleNode("id").InnerText + "." + gxmlWriteTypes)
                                                            .Replace("$文章列表%标题1$", getTdText(xn.SelectSingleNode("title").InnerText, intTitle))//新增标题1，不进行html处理
                                                            .Replace("$文章列表%标题$", "<a href=\"" + gxmlWritePath + "/" + GxmlXmlNode.SelectSingleNode("classid").InnerText + "/" + gxmlWriteName + xn.SelectSingleNode("id").InnerText + "." + gxmlWriteTypes + "\" target='_blank'>" + getTdText(xn.SelectSingleNode("title").InnerText, intTitle) + "</a>")
                                                            .Replace("$文章列表%作者$", xn.SelectSingleNode("author").InnerText)
                                                            .Replace("$文章列表%图片$", "")//新增图片img代表整个图片标签，下两个用一个
                                                            .Replace("$文章列表%图片img$", "")//新增图片img代表整个图片标签，下两个用一个
                                                            .Replace("$文章列表%日期$", xn.SelectSingleNode("pubDate").InnerText)
                                                            .Replace("$文章列表%内容$", getTdText(ParseTags(xn.SelectSingleNode("description").InnerText), intContent)));  // 替换字符 
                                    }
                                    else
                                    {
                                        // Here the image placeholder gets the raw image value, and
                                        // the img placeholder gets a full img element whose alt is
                                        // the untruncated title.
                                        sbInsert.Insert(0, GxmlAllText.Replace("$文章列表%URL$", gxmlWritePath + "/" + GxmlXmlNode.SelectSingleNode("classid").InnerText + "/" + gxmlWriteName + xn.SelectSingleNode("id").InnerText + "." + gxmlWriteTypes)
                                                            .Replace("$文章列表%标题1$", getTdText(xn.SelectSingleNode("title").InnerText, intTitle))//新增标题1，不进行html处理
                                                            .Replace("$文章列表%标题$", "<a href=\"" + gxmlWritePath + "/" + GxmlXmlNode.SelectSingleNode("classid").InnerText + "/" + gxmlWriteName + xn.SelectSingleNode("id").InnerText + "." + gxmlWriteTypes + "\" target='_blank'>" + getTdText(xn.SelectSingleNode("title").InnerText, intTitle) + "</a>")
                                                            .Replace("$文章列表%作者$", xn.SelectSingleNode("author").InnerText)
                                                            .Replace("$文章列表%图片$", xn.SelectSingleNode("image").InnerText)
                                                            .Replace("$文章列表%图片img$", "<img alt=\"" + xn.SelectSingleNode("title").InnerText + "\" src=\"" + xn.SelectSingleNode("image").InnerText + "\">")
                                                            .Replace("$文章列表%日期$", xn.SelectSingleNode("pubDate").InnerText)
                                                            .Replace("$文章列表%内容$", getTdText(ParseTags(xn.SelectSingleNode("description").InnerText), intContent)));  // 替换字符 
                                    }
                                    
                                }
                                intIndex++;
                            }
                            // 替换文章默认列表编码
                            System.IO.File.WriteAllText(context.Server.MapPath(GxmlXmlNode.SelectSingleNode("WritePath").InnerText), sbInsert.ToString(), System.Text.Encoding.GetEncoding(gxmlTempletEncoding));

                            // 替换完清空构造器
                            sbInsert.Length = 0;
                            // 文件读写操作在这之前
                            context.Response.Write("ok<br />");//OK执行完毕
                        }
                    }

                    //跳转地址
                    if (context.Request.QueryString["classs"] != null)
                    {
                        // page and classs are passed on unchanged; without classs, the response
                        // ends after the progress lines.
                        context.Response.Redirect("Gmpagelist.ashx?page=" + context.Request.QueryString["page"] + "&classs=" + context.Request.QueryString["classs"]);
                    }
                }
                catch (Exception ex)
                {
                    context.Response.Write(ex.Message);
                }
            }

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

        /// <summary>过滤HTML标记</summary>
        /// <param name="HTMLStr">HTML字符串</param>
        /// <returns></returns>
        public static string ParseTags(string HTMLStr)
        {
            // Removes each run from an opening angle bracket to the next closing one, so a
            // paragraph element around Hi yields just Hi; an opening bracket with no closing one
            // stays in the text.
            return Regex.Replace(HTMLStr, "<[^>]*>", "");
        }
        /// <summary>
        /// Keeps at most reLenth characters and marks a cut with three dots: abcdef with 4 gives
        /// abcd..., while a string of exactly 4 characters comes back unchanged.
        /// </summary>
        public string getTdText(string str, int reLenth)
        {
            if (str.Length > reLenth)

                return str.Substring(0, reLenth) + "...";

            else

                return str;
        }
    }
}
