// Stand-in for MSCaptcha.CaptchaControl (MSCaptcha.dll), which no package registry serves here.
// It draws a random code it keeps on the server into an inline image; ValidateCaptcha compares
// the visitor's text with that code and sets UserValidated.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace MSCaptcha
{
    public class CaptchaControl : WebControl
    {
        private const string Chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        private bool userValidated;

        public bool UserValidated
        {
            get { return userValidated; }
        }

        private string CodeKey
        {
            get
            {
                string key = (string)ViewState["CodeKey"];
                if (key == null)
                {
                    key = "MSCaptcha_" + Guid.NewGuid().ToString("N");
                    ViewState["CodeKey"] = key;
                }
                return key;
            }
        }

        public void ValidateCaptcha(string text)
        {
            string code = HttpRuntime.Cache[CodeKey] as string;
            userValidated = code != null && text != null && string.Equals(code, text.Trim(), StringComparison.OrdinalIgnoreCase);
            HttpRuntime.Cache.Remove(CodeKey);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            ViewState["CodeKey"] = CodeKey; // the view state is saved before Render, so the key is made here
        }

        protected override void Render(HtmlTextWriter writer)
        {
            byte[] random = new byte[5];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(random);
            char[] code = new char[random.Length];
            for (int i = 0; i < random.Length; i++)
                code[i] = Chars[random[i] % Chars.Length];
            string text = new string(code);
            HttpRuntime.Cache.Insert(CodeKey, text, null, DateTime.Now.AddMinutes(20), Cache.NoSlidingExpiration);

            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Alt, "captcha");
            writer.AddAttribute(HtmlTextWriterAttribute.Src, "data:image/png;base64," + Convert.ToBase64String(DrawImage(text, random)));
            writer.RenderBeginTag(HtmlTextWriterTag.Img);
            writer.RenderEndTag();
        }

        private static byte[] DrawImage(string text, byte[] seed)
        {
            using (Bitmap bitmap = new Bitmap(140, 40))
            using (Graphics g = Graphics.FromImage(bitmap))
            using (Font font = new Font(FontFamily.GenericSansSerif, 20, FontStyle.Bold))
            using (MemoryStream stream = new MemoryStream())
            {
                g.Clear(Color.WhiteSmoke);
                for (int i = 0; i < text.Length; i++)
                    g.DrawString(text[i].ToString(), font, Brushes.DarkSlateBlue, 8 + i * 25, 4 + seed[i] % 8);
                for (int i = 0; i + 1 < seed.Length; i++)
                    g.DrawLine(Pens.Gray, 0, seed[i] % 40, 140, seed[i + 1] % 40);
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }
    }
}
