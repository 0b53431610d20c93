/*
 * Builds a fixed-size registration form in code: two label rows, then ten TextBoxReg entries, each
 * one row below the last, with OK and Cancel underneath. Every entry's ExpressionValidated event
 * and the form's Shown event run UpdateOk, which re-checks all required entries and enables OK
 * only when they all pass. Callers fill the user properties before showing the form and read them
 * back afterwards. Reads go through Entry, so an entry still showing its watermark reads as empty.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CalibrateServices
{
    /// <summary>
    /// Registration dialog shown by ActivationService.ProductIsActivated: the user's details, the activation
    /// type and version, and the activation code the user types. OK is enabled only while every required entry
    /// is valid. An entry left at its watermark reads back as "".
    /// </summary>
    public class RegistrationDlg : Form
    {
        /// <summary>
        /// Created by AddEntry in the constructor, in this order, which is also their order on
        /// screen from top to bottom.
        /// </summary>
        private readonly TextBoxReg userName, userCompany, userStreet, userCity, userState, userZip, userCountry,
            userTelephone, userEmail, activationCode;
        private readonly Label activationType = new Label(), calibrateVersion = new Label();
        private readonly Button okButton = new Button(), cancelButton = new Button();
        /// <summary>
        /// Y coordinate of the next row. AddRow adds 28 per row, so after the twelve rows it is 12
        /// + 12 * 28 = 348, which puts the buttons at y 356 and makes the client area 392 high.
        /// </summary>
        private int top = 12;

        public RegistrationDlg()
        {
            this.Text = "Calibrate Registration";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MaximizeBox = false;
            this.MinimizeBox = false;

            AddRow("Activation type", activationType);
            AddRow("Version", calibrateVersion);
            // Company is the one entry the settings store as blank when empty; the others must be filled.
            userName = AddEntry("UserName", "User name", true, "^.+$");
            userCompany = AddEntry("UserCompany", "Company", false, "^.+$");
            userStreet = AddEntry("UserStreet", "Street", true, "^.+$");
            userCity = AddEntry("UserCity", "City", true, "^.+$");
            userState = AddEntry("UserState", "State", true, "^.+$");
            userZip = AddEntry("UserZip", "Zip", true, "^.+$");
            userCountry = AddEntry("UserCountry", "Country", true, "^.+$");
            userTelephone = AddEntry("UserTelephone", "Telephone", true, "^.+$");
            userEmail = AddEntry("UserEmail", "E-mail", true, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
            activationCode = AddEntry("ActivationCode", "Activation code", true, "^.+$");

            okButton.Text = "OK";
            okButton.Name = "OK";
            okButton.DialogResult = DialogResult.OK;
            okButton.Location = new Point(196, top + 8);
            // Starts disabled, and only UpdateOk turns it on.
            okButton.Enabled = false;
            cancelButton.Text = "Cancel";
            cancelButton.Name = "Cancel";
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new Point(284, top + 8);
            this.Controls.Add(okButton);
            this.Controls.Add(cancelButton);
            this.AcceptButton = okButton;
            this.CancelButton = cancelButton;
            this.ClientSize = new Size(384, top + 44);
            // Re-checks when the form is shown, so values set through the properties before it
            // appears can enable OK without any typing.
            this.Shown += UpdateOk;
        }

        /// <summary>
        /// Puts a caption label at x 12 and the control at x 120 on the current row, then moves top
        /// down one row; anything added later is placed from the new top.
        /// </summary>
        private void AddRow(string caption, Control control)
        {
            this.Controls.Add(new Label { Text = caption, Location = new Point(12, top + 3), AutoSize = true });
            control.Location = new Point(120, top);
            control.Width = 252;
            this.Controls.Add(control);
            top += 28;
        }

        private TextBoxReg AddEntry(string name, string watermark, bool required, string pattern)
        {
            TextBoxReg box = new TextBoxReg();
            box.Name = name;
            box.Watermark = watermark;
            box.RegexPattern = pattern;
            // The required flag is kept in Tag, where UpdateOk casts it back to bool; the
            // watermark also serves as the row caption.
            box.Tag = required;
            box.ExpressionValidated += UpdateOk;
            AddRow(watermark, box);
            return box;
        }

        private void UpdateOk(object sender, EventArgs e)
        {
            bool valid = true;
            foreach (Control control in this.Controls)
            {
                TextBoxReg box = control as TextBoxReg;
                // Only TextBoxReg controls are tested, and all of them come from AddEntry with a
                // bool Tag, so the cast holds; an optional entry never blocks OK however invalid
                // its text.
                if (box != null && (bool)box.Tag && !box.ExpressionIsValid)
                {
                    valid = false;
                }
            }
            okButton.Enabled = valid;
        }

        private static string Entry(TextBoxReg box)
        {
            // Text equal to the watermark counts as unfilled, so an entry whose typed text is
            // exactly its watermark, such as City in the City box, also reads back as empty.
            return box.Text == box.Watermark ? "" : box.Text;
        }

        /// <summary>
        /// Setters write Text directly, so an empty value leaves the entry to TextBoxReg's
        /// watermark handling.
        /// </summary>
        public String UserName { get { return Entry(userName); } set { userName.Text = value; } }
        public String UserCompany { get { return Entry(userCompany); } set { userCompany.Text = value; } }
        public String UserStreet { get { return Entry(userStreet); } set { userStreet.Text = value; } }
        public String UserCity { get { return Entry(userCity); } set { userCity.Text = value; } }
        public String UserState { get { return Entry(userState); } set { userState.Text = value; } }
        public String UserZip { get { return Entry(userZip); } set { userZip.Text = value; } }
        public String UserCountry { get { return Entry(userCountry); } set { userCountry.Text = value; } }
        public String UserTelephone { get { return Entry(userTelephone); } set { userTelephone.Text = value; } }
        public String UserEmail { get { return Entry(userEmail); } set { userEmail.Text = value; } }
        /// <summary>
        /// No setter, so the code can only come from what the user types.
        /// </summary>
        public String ActivationCode { get { return Entry(activationCode); } }
        /// <summary>
        /// These two are plain label texts; they are never validated and take no part in the OK
        /// check.
        /// </summary>
        public String ActivationType { get { return activationType.Text; } set { activationType.Text = value; } }
        public String CalibrateVersion { get { return calibrateVersion.Text; } set { calibrateVersion.Text = value; } }
    }
}
