/*
 * Collects a support message's addresses, subject, SMTP host, optional attachment path and body,
 * and sends it through System.Net.Mail when Send is clicked. The five single-line boxes are laid
 * out in one loop above the message box. The dialog closes with OK only after a send succeeds; any
 * failure is shown in a message box and the form stays open for another try.
 */
namespace DrariRio
{
	using System;
	using System.Net.Mail;
	using System.Windows.Forms;

	/// <summary>
	/// A message to support, sent through the SMTP host the user names, with an optional file
	/// attached.
	/// </summary>
	public class EmailForm : Form
	{
		public TextBox	tbTo		=	new TextBox();
		public TextBox	tbFrom		=	new TextBox();
		public TextBox	tbSubject	=	new TextBox();
		public TextBox	tbSmtpHost	=	new TextBox();
		public TextBox	tbFile		=	new TextBox();
		public TextBox	tbMessage	=	new TextBox();

		public EmailForm()
		{
			Text						=	"Email support";
			ClientSize					=	new System.Drawing.Size(480, 420);

			// The names and boxes pair by index, so both arrays must keep the same length and
			// order; rows are 26 pixels apart, so the fifth starts at y 114 and ends at 134, above
			// the message box at 142.
			string[]	names			=	{ "To:", "From:", "Subject:", "SMTP host:", "Attach file:" };
			TextBox[]	boxes			=	{ tbTo, tbFrom, tbSubject, tbSmtpHost, tbFile };
			for (int i = 0; i < names.Length; i++) {
				Label	label			=	new Label();
				label.Text				=	names[i];
				label.SetBounds(10, 12 + 26 * i, 80, 20);
				boxes[i].SetBounds(95, 10 + 26 * i, 375, 20);
				boxes[i].Anchor			=	AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
				Controls.Add(label);
				Controls.Add(boxes[i]);
			}
			tbMessage.Multiline			=	true;
			tbMessage.ScrollBars		=	ScrollBars.Both;
			tbMessage.SetBounds(10, 142, 460, 235);
			tbMessage.Anchor			=	AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			Button	send				=	new Button();
			send.Text					=	"Send";
			send.SetBounds(314, 387, 75, 23);
			send.Anchor					=	AnchorStyles.Bottom | AnchorStyles.Right;
			send.Click					+=	new EventHandler(send_Click);
			Button	cancel				=	new Button();
			cancel.Text					=	"Cancel";
			// Cancel closes through its DialogResult and CancelButton (Escape); Send has no
			// DialogResult, so it closes the form only when send_Click sets one.
			cancel.DialogResult			=	DialogResult.Cancel;
			cancel.SetBounds(395, 387, 75, 23);
			cancel.Anchor				=	AnchorStyles.Bottom | AnchorStyles.Right;

			Controls.AddRange(new Control[] { tbMessage, send, cancel });
			CancelButton				=	cancel;
		}

		void send_Click(object sender, EventArgs e)
		{
			try {
				// Disposing the message also disposes its attachments, which releases the attached
				// file; an empty attachment box adds none.
				using (MailMessage message = new MailMessage(tbFrom.Text, tbTo.Text, tbSubject.Text, tbMessage.Text)) {
					if (tbFile.Text.Length > 0) {
						message.Attachments.Add(new Attachment(tbFile.Text));
					}
					// The host is used as typed; an empty host or a malformed address throws, and
					// the catch shows the message.
					new SmtpClient(tbSmtpHost.Text).Send(message);
				}
				// Reached only after Send returns, so a failed send never closes the dialog.
				DialogResult			=	DialogResult.OK;
			}
			catch (Exception x) {
				MessageBox.Show(this, x.Message, "DrariRio Email", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
