/*
 * A one-button notice dialog built in code. OK only closes it, and it hands back no value of its
 * own.
 */
using System;
using System.Windows.Forms;

namespace pribeDor
{
    /// <summary>
    /// Shown when a new installation is finished.
    /// </summary>
    public class FormPopup2 : Form
    {
        private Label lblDone;
        private Button btnOK;

        public FormPopup2()
        {
            lblDone = new Label();
            btnOK = new Button();

            lblDone.Location = new System.Drawing.Point(15, 15);
            lblDone.Size = new System.Drawing.Size(370, 50);
            lblDone.Text = "Setup is complete. The gateway service and the website are installed.";
            btnOK.Location = new System.Drawing.Point(295, 75);
            btnOK.Size = new System.Drawing.Size(90, 26);
            btnOK.Text = "OK";
            btnOK.Click += new EventHandler(btnOK_Click);

            ClientSize = new System.Drawing.Size(400, 115);
            Controls.Add(lblDone);
            Controls.Add(btnOK);
            // FixedDialog with no maximize or minimize box keeps the window at the one size its
            // hand-placed controls fit.
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Text = "Setup Complete";
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // No DialogResult is set here, so a caller that shows this modally gets Cancel
            // whichever way it is closed.
            Close();
        }
    }
}
