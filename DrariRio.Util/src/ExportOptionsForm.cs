/*
 * A fixed dialog whose public text box and three combo boxes the caller reads after OK. Each combo
 * box starts at its first item: XML, all rows, all columns. The browse button copies a chosen save
 * path into the text box.
 */
using System;
using System.Windows.Forms;

namespace DrariRio.Util
{
	/// <summary>
	/// Asks where and how a list is exported: the file, the format (XML, CSV, CSV for Excel), and
	/// whether all rows and all columns or only the expanded rows and visible columns.
	/// </summary>
	public class ExportOptionsForm : Form
	{
		public TextBox textBox1;
		public ComboBox cbFormat;
		public ComboBox cbRows;
		public ComboBox cbCols;
		private Button buttonBrowse;
		private Button buttonOK;
		private Button buttonCancel;

		public ExportOptionsForm()
		{
			InitializeComponent();
			cbFormat.SelectedIndex = 0;
			cbRows.SelectedIndex = 0;
			cbCols.SelectedIndex = 0;
		}

		private void InitializeComponent()
		{
			textBox1 = new TextBox();
			cbFormat = new ComboBox();
			cbRows = new ComboBox();
			cbCols = new ComboBox();
			buttonBrowse = new Button();
			buttonOK = new Button();
			buttonCancel = new Button();
			Label labelFile = new Label();
			Label labelFormat = new Label();
			Label labelRows = new Label();
			Label labelCols = new Label();
			SuspendLayout();

			labelFile.Text = "File:";
			labelFile.SetBounds(12, 15, 60, 20);
			textBox1.SetBounds(80, 12, 250, 20);
			textBox1.Text = "export.xml";
			buttonBrowse.Text = "...";
			buttonBrowse.SetBounds(336, 11, 30, 22);
			buttonBrowse.Click += new EventHandler(buttonBrowse_Click);

			labelFormat.Text = "Format:";
			labelFormat.SetBounds(12, 45, 60, 20);
			cbFormat.DropDownStyle = ComboBoxStyle.DropDownList;
			cbFormat.Items.AddRange(new object[] { "XML", "CSV", "CSV for Excel" });
			cbFormat.SetBounds(80, 42, 150, 21);

			labelRows.Text = "Rows:";
			labelRows.SetBounds(12, 75, 60, 20);
			cbRows.DropDownStyle = ComboBoxStyle.DropDownList;
			cbRows.Items.AddRange(new object[] { "All rows", "Expanded rows" });
			cbRows.SetBounds(80, 72, 150, 21);

			labelCols.Text = "Columns:";
			labelCols.SetBounds(12, 105, 60, 20);
			cbCols.DropDownStyle = ComboBoxStyle.DropDownList;
			cbCols.Items.AddRange(new object[] { "All columns", "Visible columns" });
			cbCols.SetBounds(80, 102, 150, 21);

			buttonOK.Text = "OK";
			buttonOK.DialogResult = DialogResult.OK;
			buttonOK.SetBounds(210, 140, 75, 23);
			buttonCancel.Text = "Cancel";
			buttonCancel.DialogResult = DialogResult.Cancel;
			buttonCancel.SetBounds(291, 140, 75, 23);

			AcceptButton = buttonOK;
			CancelButton = buttonCancel;
			ClientSize = new System.Drawing.Size(378, 175);
			Controls.AddRange(new Control[] { labelFile, textBox1, buttonBrowse, labelFormat, cbFormat,
				labelRows, cbRows, labelCols, cbCols, buttonOK, buttonCancel });
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			Text = "Export";
			ResumeLayout(false);
		}

		private void buttonBrowse_Click(object sender, EventArgs e)
		{
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.FileName = textBox1.Text;
			sfd.Filter = "XML files (*.xml)|*.xml|CSV files (*.csv)|*.csv|All files (*.*)|*.*";
			if (sfd.ShowDialog() == DialogResult.OK)
			{
				textBox1.Text = sfd.FileName;
			}
		}
	}
}
