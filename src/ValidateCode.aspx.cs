/*
 * Serves a four-digit image code as a PNG. Page_Load disables caching and draws four digits from a
 * cryptographic random source. It stores them in a site-wide ValidateCode cookie that lasts 20
 * minutes and hands them to CreateImage. CreateImage draws noise lines and dots, each digit in a
 * random font, colour and small offset, and a border, then writes the PNG bytes as the response.
 * TwistImage is a separate sine-wave distortion that takes and returns a bitmap.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
namespace GXML
{
    public partial class ValidateCode : System.Web.UI.Page
    {
        /// <summary>
        /// The image is letterCount × letterWidth wide and letterHeight tall, so 4 × 16 = 64 by 22
        /// pixels.
        /// </summary>
        private int letterWidth = 16;                     // 单个字符的宽度
        private int letterHeight = 22;                    // 单个字符的高度
        private int letterCount = 4;                      // 验证码包括的字符个数

        /// <summary>
        /// The code may only use these ten digits; GetRandomNumberString indexes into this array.
        /// </summary>
        private char[] chars = "0123456789".ToCharArray();  // 验证码可用的字符
        private string[] fonts = { "Arial", "Georgia" }; // 可选字体，

        private const double PI = Math.PI;
        private const double PI2 = 2 * Math.PI;
        /// <summary>
        /// An immediate expiry, a past absolute expiry and no-cache headers make every request
        /// fetch a fresh image with a fresh code.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // 可以使用一般处理程序（Handler）进行处理,提高性能
            // 设置页面缓存失效（添加相应的HTTP响应头信息cache-control和expires）
            Response.Expires = 0;
            Response.Buffer = true;
            Response.ExpiresAbsolute = DateTime.Now.AddSeconds(-1);
            Response.AddHeader("pragma", "no-cache");
            Response.CacheControl = "no-cache";

            //开始准备输出图片了(可以使用Response.ContentType = "image/GIF";进行全局定义返回的内容类型。方便在页面处定义参数
            //在cookie中保存4位随机数
            string code = GetRandomNumberString(letterCount);
            // The cookie holds the code itself as its value, with path / so every page of the site
            // receives it.
            HttpCookie cookie = new HttpCookie("ValidateCode");
            cookie.Value = code;
            cookie.Path = "/";
            //设置20分钟过期
            cookie.Expires = DateTime.Now.AddSeconds(1200);
            // The cookie is added before the image is written; ClearContent in CreateImage clears
            // the body but leaves cookies in place.
            Response.Cookies.Add(cookie);
            CreateImage(code);//创建产生的随机数图像

        }


        /// <summary>
        /// 验证码生成器
        /// </summary>
        /// <param name="checkCode">验证码</param>
        public void CreateImage(string checkCode)
        {
            //  初始化图像生成器
            int int_ImageWidth = checkCode.Length * letterWidth;
            // newRandom picks fonts and offsets, while rand places the noise.
            Random newRandom = new Random();
            Bitmap image = new Bitmap(int_ImageWidth, letterHeight);
            Graphics g = Graphics.FromImage(image);
            Random rand = new Random();

            //干扰线及噪点处理
            g.Clear(Color.White);
            //画图片的背景噪音线
            for (int i = 0; i < 10; i++)
            {
                int x1 = rand.Next(image.Width);
                int x2 = rand.Next(image.Width);
                int y1 = rand.Next(image.Height);
                int y2 = rand.Next(image.Height);
                g.DrawLine(new Pen(Color.Silver), x1, y1, x2, y2);
            }
            // 噪点处理
            for (int i = 0; i < 10; i++)
            {
                // rand.Next() is never negative, so the packed ARGB value has its top bit clear
                // and each dot's alpha lies between 0 and 127.
                int x = rand.Next(image.Width);
                int y = rand.Next(image.Height);
                image.SetPixel(x, y, Color.FromArgb(rand.Next()));
            }

            // 输出不同字体和颜色的验证码字符
            for (int int_index = 0; int_index < checkCode.Length; int_index++)
            {
                int int_fontindex = newRandom.Next(fonts.Length);//随机选择字体
                string str_char = checkCode.Substring(int_index, 1);//使用的字符来至随机字符串
                Brush newBrush = new SolidBrush(GetRandomColor());
                // Each digit starts at its own 16-pixel cell plus 1 to 3 pixels: digit 2 lands at
                // x 33 to 35 and y 1 to 3.
                Point thePos = new Point(int_index * letterWidth + 1 + newRandom.Next(3), 1 + newRandom.Next(3));//随机位置
                g.DrawString(str_char, new Font(fonts[int_fontindex], 12, FontStyle.Bold), newBrush, thePos);

            }
            //画图片的边框线（灰色边）
            g.DrawRectangle(new Pen(Color.LightGray, 1), 0, 0, int_ImageWidth - 1, (letterHeight - 1));
            //保存图片数据
            MemoryStream stream = new MemoryStream();
            // The PNG is encoded to memory first; ClearContent then drops any buffered page
            // output, so the response body holds only the image bytes.
            image.Save(stream, ImageFormat.Png);
            //输出图片流
            Response.ClearContent();
            Response.ContentType = "image/Png";
            Response.BinaryWrite(stream.ToArray());
            // The graphics and bitmap are disposed only after the bytes are written.
            g.Dispose();
            image.Dispose();
        }

        /// <summary>
        /// 正弦曲线Wave扭曲图片
        /// </summary>
        /// <param name="srcBmp">源图片</param>
        /// <param name="bXDir">如果扭曲则选择为True</param>
        /// <param name="dMultValue">波形的幅度倍数，越大扭曲的程度越高，一般为3</param>
        /// <param name="dPhase">波形的起始相位，取值区间[0-2*PI)</param>
        /// <returns></returns>
        public System.Drawing.Bitmap TwistImage(Bitmap srcBmp, bool bXDir, double dMultValue, double dPhase)
        {
            // Each source pixel (i, j) is copied to a displaced spot. With bXDir true, x moves by
            // sin(2π·j/height + dPhase)·dMultValue; otherwise y moves by sin(2π·i/width +
            // dPhase)·dMultValue. The cast truncates, so with dMultValue 3 the shift is between -3
            // and 3. Pixels pushed outside the bitmap are dropped, and spots nothing lands on stay
            // white.
            System.Drawing.Bitmap destBmp = new Bitmap(srcBmp.Width, srcBmp.Height);
            // 将位图背景填充为白色
            System.Drawing.Graphics graph = System.Drawing.Graphics.FromImage(destBmp);
            graph.FillRectangle(
            new SolidBrush(System.Drawing.Color.White)
            , 0, 0, destBmp.Width, destBmp.Height);
            graph.Dispose();
            double dBaseAxisLen = bXDir ? destBmp.Height : destBmp.Width;
            for (int i = 0; i < destBmp.Width; i++)
            {
                for (int j = 0; j < destBmp.Height; j++)
                {
                    double dx = bXDir ? PI2 * j / dBaseAxisLen : PI2 * i / dBaseAxisLen;
                    dx += dPhase;
                    double dy = Math.Sin(dx);
                    // 取得当前点的颜色
                    int nOldX = bXDir ? i + (int)(dy * dMultValue) : i;
                    int nOldY = bXDir ? j : j + (int)(dy * dMultValue);

                    System.Drawing.Color color = srcBmp.GetPixel(i, j);
                    if (nOldX >= 0 && nOldX < destBmp.Width
                    && nOldY >= 0 && nOldY < destBmp.Height)
                    {
                        destBmp.SetPixel(nOldX, nOldY, color);
                    }

                }
            }
            return destBmp;

        }

        //获取一个基于当前系统时间的随机颜色
        public System.Drawing.Color GetRandomColor()

        {
            // Two generators are seeded from the clock, with a sleep of up to 49 ms between them
            // so their seeds differ; with four digits that can add close to 200 ms per image.
            Random RandomNum_First = new Random((int)DateTime.Now.Ticks);
            //  System.Threading.Thread.Sleep()方法将 当前线程阻止指定的毫秒数。这儿阻止随机的毫秒数，怕两个随机种子相同而产生重复的数字。
            System.Threading.Thread.Sleep(RandomNum_First.Next(50));
            Random RandomNum_Sencond = new Random((int)DateTime.Now.Ticks);

            int int_Red = RandomNum_First.Next(210);

            int int_Green = RandomNum_Sencond.Next(180);

            // Blue makes up the remainder toward 400 and is capped at 255. Red 100 and green 50
            // give 250, red 20 and green 30 give 255, and red 200 with green 150 exceed 300 and
            // give 0. Red stays below 210 and green below 180.
            int int_Blue = (int_Red + int_Green > 300) ? 0 : 400 - int_Red - int_Green;

            int_Blue = (int_Blue > 255) ? 255 : int_Blue;



            return Color.FromArgb(int_Red, int_Green, int_Blue);

        }

        //生成随机验证码
        public string GetRandomNumberString(int int_NumberLength)
        {
            string checkCode = String.Empty;
            using (System.Security.Cryptography.RNGCryptoServiceProvider random = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                byte[] buffer = new byte[4];
                for (int i = 0; i < int_NumberLength; i++)
                {
                    random.GetBytes(buffer);
                    // Each digit comes from four random bytes read as an unsigned integer modulo
                    // the ten available characters, e.g. 1234567 gives 7.
                    checkCode += chars[BitConverter.ToUInt32(buffer, 0) % (uint)chars.Length].ToString();
                }
            }
            return checkCode;
        }
    }
}
