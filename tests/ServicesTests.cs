/*
 * Tests ActivationService and the registration dialog end to end by running the activation check
 * while a WinForms timer plays the user. The timer finds the visible RegistrationDlg, types into
 * its entries by control name and clicks OK or Cancel. Settings are read straight from the
 * Calibrate.xml file the service writes, so each test first deletes or rewrites that file. All
 * tests share that file and ActivationService's static flags, which is why parallel test runs are
 * turned off for the assembly.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using CalibrateServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ServicesTests
{
    internal static readonly string SettingsFile = ActivationService.XmlSettingsPath + @"\Calibrate.xml";

    // Runs the activation check while a timer plays the user's part in the registration dialog.
    internal static bool Check(Action<RegistrationDlg> user, Func<bool> run = null)
    {
        Directory.CreateDirectory(ActivationService.XmlSettingsPath);
        bool shown = false;
        // A Windows Forms timer ticks through the UI thread's message loop, which keeps running
        // while the check shows its modal dialog, so the user action runs on that thread. The
        // timer stops at the first visible dialog, so the action runs only once.
        Timer timer = new Timer { Interval = 50 };
        timer.Tick += (sender, e) =>
        {
            RegistrationDlg dialog = Application.OpenForms.OfType<RegistrationDlg>().FirstOrDefault(form => form.Visible);
            if (dialog != null)
            {
                timer.Stop();
                shown = true;
                user(dialog);
            }
        };
        timer.Start();
        // run defaults to ProductIsActivated; Module1Tests passes Module1.Main instead.
        bool activated = (run ?? ActivationService.ProductIsActivated)();
        timer.Dispose();
        // Fails any check that returned without ever showing the dialog.
        Assert.True(shown);
        return activated;
    }

    internal static void Type(Form dialog, string entry, string text)
    {
        // The click clears the watermark first. KeyUp then validates the new text and raises
        // ExpressionValidated, so the dialog re-checks OK.
        TextBoxReg box = (TextBoxReg)dialog.Controls[entry];
        box.TextBoxReg_Click(box, EventArgs.Empty);
        box.Text = text;
        box.TextBoxReg_KeyUp(box, new KeyEventArgs(Keys.A));
    }

    internal static void Click(Form dialog, string button)
    {
        ((Button)dialog.Controls[button]).PerformClick();
    }

    private static string Setting(string name)
    {
        XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
        // Whitespace is preserved so that a company saved as a single space reads back as " ".
        doc.LoadXml(File.ReadAllText(SettingsFile));
        return doc.GetElementsByTagName(name)[0].InnerText;
    }

    private static void FillRequired(Form dialog)
    {
        // Fills every required entry except UserEmail, so OK stays disabled until a valid address
        // is typed.
        foreach (string entry in new[] { "UserName", "UserStreet", "UserCity", "UserState", "UserZip", "UserCountry", "UserTelephone", "ActivationCode" })
            Type(dialog, entry, "x" + entry);
    }

    [Fact]
    public void SettingsAreRestoredWhenMissingOrInvalidAndKeptWhenValid()
    {
        File.Delete(SettingsFile);
        // A missing file counts as failed validation and is rewritten with defaults.
        Check(dialog => Click(dialog, "Cancel"));
        Assert.True(ActivationService.XmlValidationFailed);
        Assert.Equal("Calibrate", Setting("product_name"));

        XmlDocument doc = new XmlDocument();
        doc.LoadXml(File.ReadAllText(SettingsFile));
        doc.GetElementsByTagName("user_name")[0].InnerText = "Kept";
        // A valid file is kept as it is, and the edited name is loaded into the dialog.
        File.WriteAllText(SettingsFile, doc.OuterXml);
        string prefilled = null;
        Check(dialog => { prefilled = dialog.UserName; Click(dialog, "Cancel"); });
        Assert.False(ActivationService.XmlValidationFailed);
        Assert.Equal("Kept", prefilled);

        // A file missing most elements fails validation and is replaced with defaults, including
        // an activation date of 1980-01-01.
        File.WriteAllText(SettingsFile, "<application xmlns=\"http://tempuri.org/Calibrate.xsd\"><product_name>Calibrate</product_name></application>");
        Check(dialog => Click(dialog, "Cancel"));
        Assert.True(ActivationService.XmlValidationFailed);
        Assert.Equal("1980-01-01", Setting("activation_date"));
    }

    [Fact]
    public void CancelSavesTheUsersEntriesAndIsNotActivated()
    {
        File.Delete(SettingsFile);
        Assert.False(Check(dialog =>
        {
            Assert.Equal("FirstActivation", dialog.ActivationType);
            Type(dialog, "UserName", "Ada Lovelace");
            Type(dialog, "UserCity", "London");
            Click(dialog, "Cancel");
        }));
        Assert.Equal("Ada Lovelace", Setting("user_name"));
        Assert.Equal("London", Setting("address_city"));
        // The untouched company is saved as a single space.
        Assert.Equal(" ", Setting("user_company"));
    }

    [Fact]
    public void OkSavesTheEncryptedCodeAndTodayButTheNextCheckAsksAgain()
    {
        Assert.True(Check(dialog =>
        {
            FillRequired(dialog);
            Type(dialog, "UserEmail", "ada@example.org");
            Type(dialog, "ActivationCode", "TYPED-CODE-1234");
            Click(dialog, "OK");
        }));
        // The stored code differs from both the typed text and a one-letter value, and today's
        // date is saved. The next check still shows the dialog and, after Cancel, reports the
        // product not activated.
        Assert.NotEqual("TYPED-CODE-1234", Setting("activation_code"));
        Assert.NotEqual("X", Setting("activation_code"));
        Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), Setting("activation_date"));
        Assert.False(Check(dialog => Click(dialog, "Cancel")));
    }

    [Fact]
    public void OkIsEnabledOnlyWhileTheRequiredEntriesAreValid()
    {
        // The dialog is never shown here: each Type call raises validation itself, and the
        // untouched company reads as empty.
        RegistrationDlg dialog = new RegistrationDlg();
        Control ok = dialog.Controls["OK"];
        FillRequired(dialog);
        Assert.False(ok.Enabled);
        Type(dialog, "UserEmail", "not an address");
        Assert.False(ok.Enabled);
        Type(dialog, "UserEmail", "ada@example.org");
        Assert.True(ok.Enabled);
        Assert.Equal("", dialog.UserCompany);
        Type(dialog, "UserCity", "");
        Assert.False(ok.Enabled);
    }

    private static string Error(TextBoxReg box)
    {
        // Reads the box's private errorProvider by reflection; GetError gives "" when no error is
        // set.
        ErrorProvider provider = (ErrorProvider)typeof(TextBoxReg).GetField("errorProvider", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
        return provider.GetError(box);
    }

    [Fact]
    public void TextBoxRegShowsTheWatermarkAndChecksTheExpression()
    {
        TextBoxReg box = new TextBoxReg { Watermark = "Zip" };
        int validated = 0;
        box.ExpressionValidated += (sender, e) => validated++;
        // Empty text shows the watermark in gray. Clicking clears it and raises
        // ExpressionValidated once.
        box.Text = "";
        Assert.Equal("Zip", box.Text);
        Assert.Equal(Color.Gray, box.ForeColor);

        box.TextBoxReg_Click(box, EventArgs.Empty);
        Assert.Equal("", box.Text);
        Assert.Equal(1, validated);

        box.RegexPattern = @"^\d+$";
        box.Text = "12a";
        // Invalid text turns red at once, but the error text is set only when the box is left.
        // Changing RegexPattern re-checks the current text straight away.
        box.TextBoxReg_KeyUp(box, new KeyEventArgs(Keys.A));
        Assert.Equal(Color.Red, box.ForeColor);
        Assert.False(box.ExpressionIsValid);
        Assert.Equal("", Error(box));
        box.TextBoxReg_Leave(box, EventArgs.Empty);
        Assert.Equal("error", Error(box));

        box.Text = "123";
        box.RegexPattern = @"^\d{3}$";
        Assert.Equal("", Error(box));
        box.RegexPattern = @"^\d{5}$";
        Assert.Equal("error", Error(box));

        KeyEventArgs escape = new KeyEventArgs(Keys.Escape);
        // Escape is marked handled and restores the gray watermark.
        box.TextBoxReg_KeyDown(box, escape);
        Assert.True(escape.Handled);
        Assert.Equal("Zip", box.Text);
        Assert.Equal(Color.Gray, box.ForeColor);
    }

    [Fact]
    public void AdministrativeUserAndCalibrateVersion()
    {
        // Expects the test process to run as an administrator and the version to read 1.0.0.0.
        Assert.True(new ActivationService().AdministrativeUser());
        Assert.Equal("1.0.0.0", ActivationService.CalibrateVersion());
    }
}
