/*
 * Keeps the registered licence text in a SavedString of the main settings, starting from an
 * unregistered text, and offers a dialog for pasting a new one. The text is stored with "\n" line
 * ends and shown with "\r\n", so the box displays its lines.
 */
namespace DrariRio
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using DrariRio.Misc;
	using DrariRio.Util;

	/// <summary>
	/// The user's licence: the registered text, kept in the user's settings. A new text is taken
	/// only when UserLicense.ValidateSignedText accepts its signature.
	/// </summary>
	public class License : UserLicense
	{
		static SavedString registeredText = new SavedString(Settings.Main, "RegisteredText", "Unregistered\nValidation=\n");

		public static string RegisteredText
		{
			get
			{
				return registeredText.curValue;
			}
		}

		public static void DoSoftwareRegistration(Form owner)
		{
			TextBox tb			=	new TextBox();
			tb.Multiline		=	true;
			tb.ScrollBars		=	ScrollBars.Both;
			tb.Font				=	new Font(FontFamily.GenericMonospace, 9);
			tb.Text				=	RegisteredText.Replace("\n", "\r\n");
			okForm f			=	new okForm("User license: paste the licence text you received", tb);
			f.Size				=	new Size(500, 350);

			// The dialog is shown again after a rejected text until one is accepted or the user
			// cancels; only an accepted text replaces the stored one.
			while (f.ShowDialog(owner) == DialogResult.OK) {
				// Converting back to "\n" means the validated text matches the stored form.
				string text		=	tb.Text.Replace("\r\n", "\n");
				if (ValidateSignedText(text)) {
					registeredText.curValue	=	text;
					MessageBox.Show(owner, "The licence is registered.", "DrariRio");
					break;
				}
				MessageBox.Show(owner, "The licence text is not valid.", "DrariRio", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
