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
            // The message is appended at the end regardless of where the user clicked, and the
            // colours are set on the inserted text itself, because not every RichTextBox keeps
            // colours set on an empty selection for the next insert. The caret ends at the end.
            int start = this.TextLength;
            this.SelectionStart = start;
            this.SelectedText = Msg;
            this.Select(start, Msg.Length);
            this.SelectionColor = ForeColor;
            this.SelectionBackColor = BackColor;
            this.Select(this.TextLength, 0);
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
