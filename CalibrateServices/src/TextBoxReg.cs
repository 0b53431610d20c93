using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.ComponentModel;

namespace CalibrateServices
{
	/// <summary>
	/// Regular Expression Watermarked Textbox
	/// </summary>
	public class TextBoxReg : TextBox
	{
		// fields
		private string defaultWatermarkText = "Watermark";
		private Color watermarkTextColor = Color.Gray;
		private Color invalidTextColor = Color.Red;
		private Color defaultTextColor = SystemColors.WindowText;
		private string watermarkText;
		private Regex regex;
		private Regex keyboardExpression;
		private string regexError;
		private string regexPattern = "^.+$";
		private ErrorProvider errorProvider;

		/// <summary>
		/// Constructor to create new textbox and set default properties
		/// </summary>
		public TextBoxReg()
			: base()
		{
			// The control starts in the hint state; the Text override shows the hint whenever the
			// text is empty.
			this.ForeColor = this.watermarkTextColor;
			this.watermarkText = this.defaultWatermarkText;
			base.Text = this.watermarkText;
			this.regex = new Regex(this.regexPattern);
			// This expression is built but nothing in this class reads it.
			this.keyboardExpression = new Regex(@"^\w$");
			this.regexError = "error";
			this.errorProvider = new ErrorProvider();
			this.Disposed += (sender, e) => this.errorProvider.Dispose();
			this.Click += this.TextBoxReg_Click;
			this.Leave += this.TextBoxReg_Leave;
			this.KeyDown += this.TextBoxReg_KeyDown;
			this.KeyUp += this.TextBoxReg_KeyUp;
			this.GotFocus += this.TextBoxReg_GotFocus;
		}

		/// <summary>
		/// Get Focus Event Handler
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void TextBoxReg_GotFocus(Object sender, EventArgs e)
		{
			// if watermarked then don't allow selection of text
			if (this.Text == this.watermarkText)
			{
				// The caret goes to the start of the hint, which is the position KeyDown checks
				// before it clears the hint.
				this.SelectionStart = 0;
				this.SelectionLength = 0;
			}
			else
			{
				// The caret goes to the end of real text, so focusing does not select all of it.
				this.SelectionStart = this.Text.Length;
				this.SelectionLength = 0;
			}
		}
		/// <summary>
		/// Handle the default key release event and implement the regular expression
		/// </summary>
		/// <param name="source"></param>
		/// <param name="e"></param>
		public void TextBoxReg_KeyUp(object source, KeyEventArgs e)
		{
			// if the text is empty then show the watermark
			if (this.Text == "")
			{
				// Showing the hint again right after the last character is deleted keeps the box
				// from ever staying empty.
				this.Text = this.watermarkText;
				this.ForeColor = this.watermarkTextColor;
			}
			else if (this.Text != this.watermarkText)
			{
				if (ExpressionIsValid) // if enough text for a match then
				{
					this.ForeColor = this.defaultTextColor;
					// The error icon is only cleared here and never set; a red colour while typing
					// is the only sign of a mismatch until the control is left.
					errorProvider.SetError(this, "");
				}
				else
					this.ForeColor = this.invalidTextColor;
			}
			// Raised on every key release, whether or not the validity changed.
			OnTextValidatedEvent(new System.EventArgs());
		}

		/// <summary>
		/// Catch Default Key Events
		/// </summary>
		/// <param name="source"></param>
		/// <param name="e"></param>
		public void TextBoxReg_KeyDown(object source, KeyEventArgs e)
		{			
			if (e.KeyCode == Keys.Escape)
			{
				// Escape drops all typed text and shows the hint again, and Handled stops the key
				// from being processed any further.
				this.Text = this.watermarkText;
				this.ForeColor = this.watermarkTextColor;
				this.SelectionStart = 0;
				this.SelectionLength = 0;
				OnTextValidatedEvent(new System.EventArgs());
				e.Handled = true;
			}
			else if (this.Text == this.watermarkText && this.SelectionStart == 0)
			{
				// Only blocks keys that would move the caret, insert a space or delete, since they
				// would act on the hint itself. Any other key clears the hint first.
				if (e.KeyValue == 32 ||  // block a space key when default is set and space is pressed
					(e.KeyValue >= 33 && e.KeyValue <= 40) || // Home, End, Page Down... 
					(e.KeyValue >= 45 && e.KeyValue <= 46) || // Insert, Delete keys
					(e.KeyValue >= 112 && e.KeyValue <= 123)) // function keys F1 - F12
				{
					e.SuppressKeyPress = true;
				}
				else
				{
					// Goes through base.Text because the overridden setter would put the watermark
					// straight back when given "". This runs before the key is processed, so the
					// pressed character replaces the hint.
					base.Text = "";
					OnTextValidatedEvent(new System.EventArgs());
				}
			}
		}

		/// <summary>
		/// Leave textbox, replaces text with watermark if no text exists
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void TextBoxReg_Leave(Object sender, EventArgs e)
		{
			if (this.Text == "")
			{
				this.Text = this.watermarkText;
				this.ForeColor = this.watermarkTextColor;
				OnTextValidatedEvent(new System.EventArgs());
			}
			// The check runs after the empty case above, so a box that was just cleared shows the
			// hint and gets no error icon.
			if (this.Text == watermarkText || this.regex.IsMatch(this.Text))
			{
				errorProvider.SetError(this, "");
			}
			else
			{
				errorProvider.SetError(this, this.regexError);
			}
		}

		/// <summary>
		/// Handles the textbox on a click event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void TextBoxReg_Click(object sender, System.EventArgs e)
		{
			if (this.Text == watermarkText)
			{
				// The hint is cleared directly, skipping the Text setter, which would put it back.
				base.Text = "";
				this.ForeColor = this.defaultTextColor;
				OnTextValidatedEvent(new System.EventArgs());
			}
		}

		/// <summary>
		/// Event that indicates expression validation occured
		/// </summary>
		[Browsable(true)]
		[Category("Validation")]
		[Description("Event that is raised when ExpressionValidated changes")]
		public event EventHandler<EventArgs> ExpressionValidated;

		/// <summary>
		/// Raise expression validated event
		/// </summary>
		/// <param name="e"></param>
		public void OnTextValidatedEvent(EventArgs e)
		{
			EventHandler<EventArgs> handler = this.ExpressionValidated;
			if (handler != null)
				handler(this, e);
		}

		/// <summary>
		/// Determine if expression is valid
		/// </summary>
		[Browsable(false)]
		public bool ExpressionIsValid
		{
			get
			{
				// The hint never counts as valid, even when the pattern would match it. With the
				// default "^.+$", any non-hint text of one or more characters passes.
				return (this.Text != watermarkText) && this.regex.IsMatch(this.Text);
			}
		}

		/// <summary>
		/// watermark text is the rest of the default text.
		/// Should not be set directly, should add in designer for runtime
		/// </summary>
		[Browsable(true)]
		[Category("Watermark")]
		[Description("string used to describe the TextBox's contents")]
		[DefaultValue(typeof(string), "Watermark")]
		public string Watermark
		{
			get { return this.watermarkText; }
			set
			{
				if (this.Text == value)
					this.ForeColor = this.watermarkTextColor;
				else if (this.Text == "" || this.Text == this.watermarkText)
				{
					base.Text = value;
					this.ForeColor = this.watermarkTextColor;
				}
				// Assigning "" falls back to the default hint text, so watermarkText is never
				// empty. The checks above still compare against the old hint, which is how a box
				// showing the old hint gets the new one.
				this.watermarkText = value == "" ? this.defaultWatermarkText : value;
			}
		}

		/// <summary>
		/// Override the default text block and add behavior
		/// </summary>
		[Browsable(true)]
		public override string Text
		{
			get { return base.Text; }

			set
			{
				// Empty and the watermark string are treated the same: either way the box holds
				// the watermark in grey. So the text can be read back as the watermark but never
				// as "", and a real entry equal to the watermark is lost.
				if (value == "" || value == this.watermarkText)
				{
					this.ForeColor = this.watermarkTextColor;
					base.Text = this.watermarkText;
				}
				else
				{
					this.ForeColor = this.defaultTextColor;
					base.Text = value;
				}
			}
		}

		/// <summary>
		/// RegexPattern is the regular expression used to determine which keys are to be allowed
		/// by the textbox. All textbox are in write mode all the time, so it changes some parents
		/// expected bahavior.  There are many ways to disable keys when something is incorrect.
		/// This just turns the text RedColor and through when the composite match isn't yet true.
		/// </summary>
		[Browsable(true)]
		[Category("Validation")]
		[Description("a Regex pattern used to validate the text as it is entered by user")]
		[DefaultValue(typeof(string), "^.+$")]
		public string RegexPattern
		{
			get { return this.regexPattern; }
			set
			{
				// The Regex is rebuilt on each set, so an invalid pattern throws here and the old
				// pattern is kept. Existing text is checked again straight away.
				this.regex = new Regex(value);
				this.regexPattern = value;
				if (this.Text == "" || this.Text == this.watermarkText)
				{
					this.ForeColor = this.watermarkTextColor;
					errorProvider.SetError(this, "");
				}
				else if (!this.regex.IsMatch(this.Text))
				{
					this.ForeColor = this.invalidTextColor;
					errorProvider.SetError(this, this.regexError);
				}
				else
				{
					this.ForeColor = this.defaultTextColor;
					errorProvider.SetError(this, "");
				}
			}
		}

		/// <summary>
		/// Get or set the error message when an invalid entry is made to the regular expression
		/// </summary>
		[Browsable(true)]
		[Category("Validation")]
		[Description("Error message for ErrorProvider")]
		[DefaultValue(typeof(string), "error")]
		public string RegexError
		{
			get { return this.regexError; }
			set
			{
				// Changing the message also re-checks the current text, so an icon already shown
				// picks up the new message.
				this.regexError = value;
				if (this.Text == "" || this.Text == this.watermarkText)
				{
					this.ForeColor = this.watermarkTextColor;
					errorProvider.SetError(this, "");
				}
				else if (!this.regex.IsMatch(this.Text))
				{
					this.ForeColor = this.invalidTextColor;
					errorProvider.SetError(this, this.regexError);
				}
				else
				{
					this.ForeColor = this.defaultTextColor;
					errorProvider.SetError(this, "");
				}
			}
		}
	}
}
