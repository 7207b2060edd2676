/*
 * Checks the login form in order: all three fields filled, the typed code equal to the
 * ValidateCode cookie, then the user name found as a key among the /appSettings/add entries of
 * Gxml.config. That entry's value must equal the MD5 hash of the password. On success the name
 * goes into Session["Username"], which the admin pages test, and the browser moves to
 * Gmlists.aspx; each failure writes an alert script that reloads Glogin.aspx.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace GXML
{
    public partial class Glogin : System.Web.UI.Page
    {
        protected void Button1_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(username.Text.Trim()) || string.IsNullOrEmpty(password.Text) || string.IsNullOrEmpty(validatecode.Text.Trim()))
            {
                Response.Write("<script>alert('用户名、密码和验证码不能为空!');window.location.href ='Glogin.aspx'</script>");
                return;
            }
            //验证码保存在cookie中
            HttpCookie cookie = Request.Cookies["ValidateCode"];
            if (cookie == null || cookie.Value != validatecode.Text.Trim())
            {
                Response.Write("<script>alert('验证码错误!');window.location.href ='Glogin.aspx'</script>");
                return;
            }
            //每次登录都读取 Gxml.config，修改的密码立即生效
            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(Server.MapPath("Gxml.config"));
            XmlNodeList xNodeL = xDoc.SelectNodes("/appSettings/add");
            foreach (XmlElement xE in xNodeL)
            {
                // The first entry whose key matches decides the outcome, and the return after
                // either branch keeps later entries with the same key from being tried.
                if (xE.Attributes["key"].InnerXml == username.Text.Trim())
                {
                    if (xE.Attributes["value"].Value == FormsAuthentication.HashPasswordForStoringInConfigFile(password.Text, "MD5"))
                    {
                        Session["Username"] = username.Text.Trim();
                        Response.Redirect("Gmlists.aspx");
                    }
                    else
                    {
                        Response.Write("<script>alert('密码错误!');window.location.href ='Glogin.aspx'</script>");
                    }
                    return;
                }
            }
            // Reached only when no entry's key equals the trimmed user name.
            Response.Write("<script>alert('用户名不存在!');window.location.href ='Glogin.aspx'</script>");
        }
    }
}
