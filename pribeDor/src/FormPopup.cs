/*
 * A yes/no dialog built entirely in code, with no designer file. Each button stores its answer in
 * returnValue and then closes the form, so the caller reads returnValue once the dialog has
 * closed.
 */
using System;
using System.Windows.Forms;

namespace pribeDor
{
    /// <summary>
    /// Asked when the SMTP page is skipped: whether the settings on it are to be saved to the
    /// database as the default account theme anyway. returnValue is true for Yes.
    /// </summary>
    public class FormPopup : Form
    {
        /// <summary>
        /// This stays false, its default, when the dialog is closed from its title bar, since
        /// neither click handler then runs; closing it that way counts as No.
        /// </summary>
        public bool returnValue;

        private Label lblQuestion;
        private Button btnYes;
        private Button btnNo;

        public FormPopup()
        {
            lblQuestion = new Label();
            btnYes = new Button();
            btnNo = new Button();

            // The positions are fixed pixel values laid out for the 400 by 115 client area set
            // below, with the two buttons side by side at its lower right.
            lblQuestion.Location = new System.Drawing.Point(15, 15);
            lblQuestion.Size = new System.Drawing.Size(370, 50);
            lblQuestion.Text = "The SMTP settings have not been tested. Save them as the default account theme anyway?";
            btnYes.Location = new System.Drawing.Point(195, 75);
            btnYes.Size = new System.Drawing.Size(90, 26);
            btnYes.Text = "Yes";
            btnYes.Click += new EventHandler(btnYes_Click);
            btnNo.Location = new System.Drawing.Point(295, 75);
            btnNo.Size = new System.Drawing.Size(90, 26);
            btnNo.Text = "No";
            btnNo.Click += new EventHandler(btnNo_Click);

            ClientSize = new System.Drawing.Size(400, 115);
            Controls.Add(lblQuestion);
            Controls.Add(btnYes);
            Controls.Add(btnNo);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Text = "Skip SMTP";
        }

        private void btnYes_Click(object sender, EventArgs e)
        {
            // This is set before Close so the answer is already stored when the caller looks at it
            // after the dialog ends.
            returnValue = true;
            Close();
        }

        private void btnNo_Click(object sender, EventArgs e)
        {
            returnValue = false;
            Close();
        }
    }
}
