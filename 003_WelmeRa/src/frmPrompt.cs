/*
 * Builds a fixed-size dialog in code; the caller sets Prompt and Value before showing it and reads
 * Value after it closes.
 */
using System.Windows.Forms;

namespace WelmeRa
{
    // The prompt() dialog: the message, a text box with the value, OK and Cancel.
    public class frmPrompt : Form
    {
        Label _prompt = new Label();
        TextBox _value = new TextBox();
        Button _ok = new Button();
        Button _cancel = new Button();

        public frmPrompt()
        {
            Text = "[Rules Engine] Prompt";
            ClientSize = new System.Drawing.Size(360, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            _prompt.SetBounds(10, 10, 340, 20);
            _value.SetBounds(10, 35, 340, 20);
            _ok.SetBounds(190, 72, 75, 25);
            _cancel.SetBounds(275, 72, 75, 25);
            _ok.Text = "OK";
            _cancel.Text = "Cancel";
            // A button with a DialogResult closes a modal dialog with that result when clicked,
            // and AcceptButton and CancelButton tie Enter and Escape to the same buttons.
            _ok.DialogResult = DialogResult.OK;
            _cancel.DialogResult = DialogResult.Cancel;
            AcceptButton = _ok;
            CancelButton = _cancel;
            Controls.AddRange(new Control[] { _prompt, _value, _ok, _cancel });
        }

        /// <summary>
        /// Both properties read and write the controls directly, so a Value set beforehand is the
        /// default text the user sees.
        /// </summary>
        public string Prompt
        {
            get { return _prompt.Text; }
            set { _prompt.Text = value; }
        }

        public string Value
        {
            get { return _value.Text; }
            set { _value.Text = value; }
        }
    }
}
