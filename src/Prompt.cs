/*
 * Shows a small modal window that stays on top, with a label, a text box and an OK button, and
 * returns whatever was typed once the window closes.
 */
using Microsoft.Win32;
using System.Windows.Forms;

namespace Hoursboard
{
    public static class Prompt
    {
        public static string ShowDialog(string text, string caption)
        {
            Form prompt = new Form();
            prompt.TopMost = true;
            prompt.Activate();
            prompt.StartPosition = FormStartPosition.CenterScreen;
            prompt.Width = 350;
            prompt.Height = 150;
            prompt.Text = caption;
            Label textLabel = new Label() { Left = 50, Top = 20, Width = 300, Text = text };
            TextBox textBox = new TextBox() { Left = 50, Top = 50, Width = 200 };
            Button confirmation = new Button() { Text = "OK", Left = 200, Width = 50, Top = 80 };
            confirmation.Click += (sender, e) => { prompt.Close(); };
            // Pressing Enter clicks OK, which closes the form.
            prompt.AcceptButton = confirmation;
            prompt.Controls.Add(confirmation);
            prompt.Controls.Add(textLabel);
            prompt.Controls.Add(textBox);
            prompt.ShowDialog();
            // The text is read after the modal loop ends but before Dispose, and closing the
            // window by its title bar also returns the typed text.
            string answer = textBox.Text;
            prompt.Dispose();
            return answer;
        }
    }
}
