/*
 * Returns, as JSON, a listing of one folder under the picfile directory beneath GxmlWritePath, for
 * a logged-in session. The optional dir parameter picks one of four category subfolders (created
 * on first use), path walks below it, and order chooses how files are sorted; directories are
 * always sorted by name. Each entry reports whether it is a folder, its size, extension, name,
 * last-write time and whether its extension is an image type. The listing also returns the current
 * path, its URL, the parent path and a total count. The three nested comparers order the full path
 * strings returned by the Directory calls.
 */
using System;
using System.Configuration;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using LitJson;
using System.IO;
using System.Text.RegularExpressions;

namespace GXML
{
    public class file_manager_json : IHttpHandler, IReadOnlySessionState, IRequiresSessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            if (context.Session["Username"] == null)
            {
                context.Response.Redirect("Glogin.aspx");
            }
            else
            {
                // root_VirtualPath and root_Url hold the same string: the first is mapped to a
                // physical folder, the second is returned as the URL base for the listed files.
                String WritePath = ConfigurationManager.AppSettings["GxmlWritePath"].ToString();
                String root_VirtualPath = WritePath + "/picfile/";
                String root_Url = WritePath + "/picfile/";
                string ext_name = "gif,jpg,jpeg,png,bmp";

                String current_path, current_url, current_dir_path, moveup_dir_path;
                String root_path;
                root_path = context.Server.MapPath(root_VirtualPath);

                String dir_name = context.Request.QueryString["dir"];
                if (!string.IsNullOrEmpty(dir_name))
                {
                    // Response.End stops the request here, so only image, flash, media or file can
                    // extend the root.
                    if (Array.IndexOf("image,flash,media,file".Split(','), dir_name) == -1)
                    {
                        context.Response.Write("Invalid Directory name.");
                        context.Response.End();
                    }
                    root_path += dir_name + "/";
                    root_Url += dir_name + "/";
                    if (!Directory.Exists(root_path))
                    {
                        Directory.CreateDirectory(root_path);
                    }
                }

                String path = context.Request.QueryString["path"];
                // path is relative to the root and, when present, must end with a slash, such as
                // photos/.
                path = String.IsNullOrEmpty(path) ? "" : path;
                if (path == "")
                {
                    current_path = root_path;
                    current_url = root_Url;
                    current_dir_path = "";
                    moveup_dir_path = "";
                }
                else
                {
                    current_path = root_path + path;
                    current_url = root_Url + path;
                    current_dir_path = path;
                    // Removes the last segment to give the parent path: a/b/ becomes a/, and a/
                    // becomes an empty string, meaning the root.
                    moveup_dir_path = Regex.Replace(current_dir_path, @"(.*?)[^\/]+\/$", "$1");
                }

                String order = context.Request.QueryString["order"];
                order = String.IsNullOrEmpty(order) ? "" : order.ToLower();

                // These checks run before any directory is read. Any path containing .. is
                // refused, a non-empty path without the trailing slash is refused, and a missing
                // folder ends the request with a message.
                if (Regex.IsMatch(path, @"\.\."))
                {
                    context.Response.Write("Access is not allowed.");
                    context.Response.End();
                }
                if (path != "" && !path.EndsWith("/"))
                {
                    context.Response.Write("Parameter is not valid.");
                    context.Response.End();
                }
                if (!Directory.Exists(current_path))
                {
                    context.Response.Write("Directory does not exist.");
                    context.Response.End();
                }

                String[] dirList = Directory.GetDirectories(current_path);
                String[] fileList = Directory.GetFiles(current_path);
                // Unknown or missing order values fall through to name sorting.
                switch (order)
                {
                    case "size":
                        Array.Sort(dirList, new NameSorter());
                        // SizeSorter reads file lengths, so it is only applied to the file list.
                        Array.Sort(fileList, new SizeSorter());
                        break;
                    case "type":
                        Array.Sort(dirList, new NameSorter());
                        Array.Sort(fileList, new TypeSorter());
                        break;
                    case "name":
                    default:
                        Array.Sort(dirList, new NameSorter());
                        Array.Sort(fileList, new NameSorter());
                        break;
                }

                Hashtable result = new Hashtable();
                result["moveup_dir_path"] = moveup_dir_path;
                result["current_dir_path"] = current_dir_path;
                result["current_url"] = current_url;
                // total_count counts folders and files together; folders are listed before files
                // in file_list.
                result["total_count"] = dirList.Length + fileList.Length;
                List<Hashtable> dirFileList = new List<Hashtable>();
                result["file_list"] = dirFileList;
                for (int i = 0; i < dirList.Length; i++)
                {
                    DirectoryInfo dir = new DirectoryInfo(dirList[i]);
                    Hashtable hash = new Hashtable();
                    hash["is_dir"] = true;
                    // has_file is true when the folder contains any file or subfolder.
                    hash["has_file"] = (dir.GetFileSystemInfos().Length > 0);
                    hash["filesize"] = 0;
                    hash["is_photo"] = false;
                    hash["filetype"] = "";
                    hash["filename"] = dir.Name;
                    hash["datetime"] = dir.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss");
                    dirFileList.Add(hash);
                }
                for (int i = 0; i < fileList.Length; i++)
                {
                    FileInfo file = new FileInfo(fileList[i]);
                    Hashtable hash = new Hashtable();
                    hash["is_dir"] = false;
                    hash["has_file"] = false;
                    hash["filesize"] = file.Length;
                    // The extension is compared without its dot and in lower case, so Photo.JPG
                    // counts as a photo, while filetype keeps the original JPG.
                    hash["is_photo"] = (Array.IndexOf(ext_name.Split(','), file.Extension.TrimStart('.').ToLower()) >= 0);
                    hash["filetype"] = file.Extension.TrimStart('.');
                    hash["filename"] = file.Name;
                    hash["datetime"] = file.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss");
                    dirFileList.Add(hash);
                }

                context.Response.AddHeader("Content-Type", "application/json; charset=UTF-8");
                // LitJson's JsonMapper serializes the Hashtable and its nested list of Hashtables
                // into the response body.
                context.Response.Write(JsonMapper.ToJson(result));
                context.Response.End();
            }
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Null entries sort before any path; otherwise the full paths are compared with
        /// String.CompareTo, which is culture-sensitive.
        /// </summary>
        public class NameSorter : IComparer
        {

            public int Compare(Object x, Object y)
            {
                if (x == null && y == null)
                {
                    return 0;
                }

                if (x == null)
                {
                    return -1;
                }

                if (y == null)
                {
                    return 1;
                }

                FileInfo xInfo = new FileInfo(x.ToString());
                FileInfo yInfo = new FileInfo(y.ToString());

                return xInfo.FullName.CompareTo(yInfo.FullName);
            }
        }

        /// <summary>
        /// Orders by byte length, smallest first. Equal sizes compare as equal, so their relative
        /// order after Array.Sort is not guaranteed.
        /// </summary>
        public class SizeSorter : IComparer
        {

            public int Compare(Object x, Object y)
            {
                if (x == null && y == null)
                {
                    return 0;
                }

                if (x == null)
                {
                    return -1;
                }

                if (y == null)
                {
                    return 1;
                }

                FileInfo xInfo = new FileInfo(x.ToString());
                FileInfo yInfo = new FileInfo(y.ToString());

                return xInfo.Length.CompareTo(yInfo.Length);
            }
        }

        /// <summary>
        /// Orders by extension including its dot, so .gif comes before .png; a file with no
        /// extension has an empty one and sorts first.
        /// </summary>
        public class TypeSorter : IComparer
        {
            public int Compare(Object x, Object y)
            {
                if (x == null && y == null)
                {
                    return 0;
                }

                if (x == null)
                {
                    return -1;
                }

                if (y == null)
                {
                    return 1;
                }

                FileInfo xInfo = new FileInfo(x.ToString());
                FileInfo yInfo = new FileInfo(y.ToString());

                return xInfo.Extension.CompareTo(yInfo.Extension);
            }
        }
    }
}
