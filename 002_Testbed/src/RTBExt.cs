using System;
using System.Windows.Forms;
using System.Drawing;

namespace Testbed
{
    /// <summary>
    /// Every WriteLine writes the message first and then the line break, so line breaks never
    /// precede their message.
    /// </summary>
    public class RTBExt : RichTextBox
    {
        public void Write(String Msg)
        {
            Write(Msg, this.ForeColor, this.BackColor);
        }

        public void Write(String Msg, Color ForeColor)
        {
            Write(Msg, ForeColor, this.BackColor);
        }

        public void Write(String Msg, Color ForeColor, Color BackColor)
        {
            // Moving the caret to the end with no selection makes the colours set next apply only
            // to the inserted text, so every message is appended after existing content regardless
            // of where the user clicked.
            this.SelectionStart = this.TextLength;
            this.SelectionColor = ForeColor;
            this.SelectionBackColor = BackColor;
            this.SelectedText = Msg;
            this.Invalidate();
        }

        public void WriteLine()
        {
            // The line break always uses the control's own colours, so a custom background stops
            // at the end of the message.
            this.Write(Environment.NewLine, this.ForeColor, this.BackColor);
        }

        public void WriteLine(String Msg)
        {
            this.Write(Msg, this.ForeColor, this.BackColor);
            this.WriteLine();
        }

        public void WriteLine(String Msg, Color ForeColor)
        {
            this.Write(Msg, ForeColor, this.BackColor);
            this.WriteLine();
        }

        public void WriteLine(String Msg, Color ForeColor, Color BackColor)
        {
            this.Write(Msg, ForeColor, BackColor);
            this.WriteLine();
        }
    }
}
