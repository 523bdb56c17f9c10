/*
 * Text helpers for Chinese encodings, plus a modal input prompt. Every conversion first removes
 * all spaces and then calls the VisualBasic StrConv routine for traditional or simplified
 * characters. The encoders then produce BIG5 or GBK bytes, optionally fixed to a given length.
 */
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;

namespace KGEDIT
{
    #region "字符串操作组件"

    /// <summary>
    /// 字符串相关操作组件
    /// </summary>
    public static class Str
    {
        #region "BIG5码 转换为字符串"

        /// <summary>
        /// 将给定的BIG5文本编码转换为Unicode文本
        /// </summary>
        public static string Big5ToUnicode(byte[] big5bytes)
        {
            // On .NET Core and later, the BIG5 and GBK encoding names resolve only after
            // CodePagesEncodingProvider has been registered.
            return Encoding.GetEncoding("BIG5").GetString(big5bytes);
        }

        #endregion

        #region "转换为BIG5码"

        /// <summary>
        /// 将给定的文本转换为繁体并编码为BIG5
        /// </summary>
        public static byte[] UnicodeToBig5(string str, int length)
        {
            //转换为繁体
            string tempstr = Microsoft.VisualBasic.Strings.StrConv(str.Replace(" ", ""), Microsoft.VisualBasic.VbStrConv.TraditionalChinese, 0);
            //转换为BIG5
            byte[] tempbytes = Encoding.GetEncoding("BIG5").GetBytes(tempstr);
            // A positive length gives an array of exactly that size: shorter text is padded with
            // zero bytes, and longer text is cut, which can split a two-byte character. Example: 5
            // encoded bytes with length 8 yield those 5 followed by three zeros. A length of zero
            // or less returns the bytes unpadded.
            if (length > 0)
            {
                byte[] resultbytes = new byte[length];
                for (int i = 0; (i <= Math.Min(tempbytes.Length, length) - 1); i++)
                {
                    resultbytes[i] = tempbytes[i];
                }
                return resultbytes;
            }
            else
            {
                return tempbytes;
            }
        }

        #endregion

        #region "GBK码 转换为字符串"

        /// <summary>
        /// 将给定的GBK文本编码转换为Unicode文本
        /// </summary>
        public static string GBKToUnicode(byte[] GBKbytes)
        {
            return Encoding.GetEncoding("GBK").GetString(GBKbytes);
        }

        #endregion

        #region "转换为GBK码"

        /// <summary>
        /// 将给定的文本转换为繁体并编码为GBK
        /// </summary>
        public static byte[] UnicodeToGBK(string str, int length)
        {
            //转换为繁体
            string tempstr = Microsoft.VisualBasic.Strings.StrConv(str.Replace(" ", ""), Microsoft.VisualBasic.VbStrConv.TraditionalChinese, 0);
            //转换为GBK
            byte[] tempbytes = Encoding.GetEncoding("GBK").GetBytes(tempstr);
            // Applies the same fixed-length rule as UnicodeToBig5 to the GBK bytes.
            if (length > 0)
            {
                byte[] resultbytes = new byte[length];
                for (int i = 0; (i <= Math.Min(tempbytes.Length, length) - 1); i++)
                {
                    resultbytes[i] = tempbytes[i];
                }
                return resultbytes;
            }
            else
            {
                return tempbytes;
            }
        }

        #endregion

        #region "转换为繁体 字符串"

        /// <summary>
        /// 将给定的字符串转换为繁体
        /// </summary>
        public static string SimpleToTradition(string str)
        {
            // Spaces are removed too, so the result can be shorter than str, and a null str throws
            // at Replace.
            return Microsoft.VisualBasic.Strings.StrConv(str.Replace(" ", ""), Microsoft.VisualBasic.VbStrConv.TraditionalChinese, 0);
        }

        #endregion

        #region "转换为简体 字符串"

        /// <summary>
        /// 将给定的字符串转换为简体
        /// </summary>
        public static string TraditionToSimple(string str)
        {
            return Microsoft.VisualBasic.Strings.StrConv(str.Replace(" ", ""), Microsoft.VisualBasic.VbStrConv.SimplifiedChinese, 0);
        }

        #endregion

        #region "获取字符串 字节 长度"

        /// <summary>
        /// 获取给定字符串转换为繁体BIG5编码后的字节长度
        /// </summary>
        public static int GetStringLength(string str)
        {
            //转换为繁体
            string tempstr = Microsoft.VisualBasic.Strings.StrConv(str.Replace(" ", ""), Microsoft.VisualBasic.VbStrConv.TraditionalChinese, 0);

            //转换为BIG5
            byte[] tempbytes = Encoding.GetEncoding("BIG5").GetBytes(tempstr);
            // Counts bytes up to the first zero byte; since bytes are unsigned, the test only
            // stops on 0. Encoded text has no zero byte unless the string held a NUL character, so
            // this is usually the full BIG5 length, for example 2 for "a b" once the space is
            // gone.
            int j = 0;
            for (int i = 0; (i <= tempbytes.Length - 1); i++)
            {
                if (tempbytes[i] <= 0)
                {
                    break;
                }
                j++;
            }
            return j;
        }

        #endregion

        #region "VB InputBox"

        /// <summary>
        /// 模仿VB InputBox
        /// </summary>
        /// <param name="Caption">标题</param>
        /// <param name="Hint">提示</param>
        /// <param name="Default">默认值</param>
        public static string InputBox(string Caption, string Hint, string Default)
        {
            // Builds a fixed-size modal form by hand from a label, a text box and two buttons
            // whose DialogResult values close it.
            Form inputbox = new Form();

            inputbox.MinimizeBox = false;
            inputbox.MaximizeBox = false;
            inputbox.StartPosition = FormStartPosition.CenterScreen;
            inputbox.Width = 220;
            inputbox.Height = 150;
            inputbox.FormBorderStyle = FormBorderStyle.FixedDialog;
            inputbox.Text = Caption;


            //提示文字
            Label label = new Label();
            label.Text = Hint;
            label.Left = 10;
            label.Top = 20;
            label.Parent = inputbox;
            label.AutoSize = true;

            //文本框
            TextBox txt = new TextBox();
            txt.Left = 30;
            txt.Top = 45;
            txt.Width = 160;
            txt.Parent = inputbox;
            txt.Text = Default;
            txt.SelectAll();

            Button btn_OK = new Button();
            btn_OK.Left = 30;
            btn_OK.Top = 80;
            btn_OK.Parent = inputbox;
            btn_OK.Text = "确定";
            //指定回车时表单处理为确定
            inputbox.AcceptButton = btn_OK;
            //指定返回值
            btn_OK.DialogResult = DialogResult.OK;


            // No CancelButton is set on the form, so Esc does not trigger this button. Closing the
            // window from its title bar also makes ShowDialog return Cancel.
            Button btn_cancel = new Button();
            btn_cancel.Left = 120;
            btn_cancel.Top = 80;
            btn_cancel.Parent = inputbox;
            btn_cancel.Text = "取消";
            //指定返回值
            btn_cancel.DialogResult = DialogResult.Cancel;
            txt.Text = Default;

            // Returns null, not an empty string, on Cancel, so callers can tell a dismissed dialog
            // from an empty entry. The finally block disposes the form, which ShowDialog does not
            // do when it closes.
            try
            {
                if (inputbox.ShowDialog() == DialogResult.OK)
                {
                    return txt.Text;
                }
                else
                {
                    return default(string);
                }
            }
            finally
            {
                inputbox.Dispose();
            }


        }

        #endregion
    }

    #endregion

}
