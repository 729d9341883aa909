/*
 * Loads each option from ConfigManager into its control when built, with a default for any key not
 * stored yet. OK writes every control back and then raises the global change once, so listeners
 * see the full new set at once. Cancel writes nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Jaltavan.Core;

namespace Jaltavan.Synapse
{
	/// <summary>
	/// The Tools/Options window: the user's settings of the designer, read from and written to the
	/// ConfigManager. OK writes them and raises the global config change, so the parts that read
	/// them (the undo stack, the libraries) reload.
	/// </summary>
	public class OptionsDialog : Form
	{
		private Nexus nexus;
		private CheckBox autoUpdate;
		private CheckBox showStartPane;
		private CheckBox limitUndo;
		private NumericUpDown undoLevels;
		private Label undoLevelsLabel;
		private Label userDirLabel;
		private TextBox userDir;
		private Label encryptionLabel;
		private ComboBox encryption;
		private Button ok;
		private Button cancel;

		public OptionsDialog(Nexus nexus)
		{
			this.nexus = nexus;
			InitializeComponent();
			// The main window becomes the owner, which CenterParent uses to place the dialog.
			Owner = nexus.Synapse;

			autoUpdate.Checked = ConfigManager.GetParam("Synapse_AutoUpdate", true);
			showStartPane.Checked = ConfigManager.GetParam("Synapse_ShowStartPane", true);
			limitUndo.Checked = ConfigManager.GetParam("Synapse_LimitUndoStack", false);
			// NumericUpDown throws on a value outside 1..1000, so the stored count is clamped
			// first: 0 shows as 1, 5000 as 1000.
			undoLevels.Value = Math.Max(undoLevels.Minimum, Math.Min(undoLevels.Maximum, ConfigManager.GetParam("Synapse_UndoLevels", 20)));
			userDir.Text = ConfigManager.GetParam("Synapse_UserDir", Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Jaltavan Synapse");
			encryption.Items.AddRange(Enum.GetNames(typeof(EncryptionMode)));
			// SelectedItem takes only a name present in Items, so a stored name that is no
			// EncryptionMode name leaves nothing selected.
			encryption.SelectedItem = ConfigManager.GetParam("Synapse_DefaultEncryption", EncryptionMode.NoEncryption.ToString());
		}

		private void ok_Click(object sender, EventArgs e)
		{
			ConfigManager.SetParam("Synapse_AutoUpdate", autoUpdate.Checked);
			ConfigManager.SetParam("Synapse_ShowStartPane", showStartPane.Checked);
			ConfigManager.SetParam("Synapse_LimitUndoStack", limitUndo.Checked);
			ConfigManager.SetParam("Synapse_UndoLevels", (int)undoLevels.Value);
			ConfigManager.SetParam("Synapse_UserDir", userDir.Text);
			// When nothing is selected the stored encryption setting is left as it was.
			if (encryption.SelectedItem != null)
				ConfigManager.SetParam("Synapse_DefaultEncryption", (string)encryption.SelectedItem);
			// Raised only after every SetParam above, so a listener never reads a half-written
			// set.
			ConfigManager.OnGlobalConfigChanged();
			Close();
		}

		private void cancel_Click(object sender, EventArgs e)
		{
			// The button's Cancel DialogResult already ends a modal dialog; Close covers a
			// modeless one.
			Close();
		}

		private void InitializeComponent()
		{
			this.autoUpdate = new System.Windows.Forms.CheckBox();
			this.showStartPane = new System.Windows.Forms.CheckBox();
			this.limitUndo = new System.Windows.Forms.CheckBox();
			this.undoLevelsLabel = new System.Windows.Forms.Label();
			this.undoLevels = new System.Windows.Forms.NumericUpDown();
			this.userDirLabel = new System.Windows.Forms.Label();
			this.userDir = new System.Windows.Forms.TextBox();
			this.encryptionLabel = new System.Windows.Forms.Label();
			this.encryption = new System.Windows.Forms.ComboBox();
			this.ok = new System.Windows.Forms.Button();
			this.cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.autoUpdate.Location = new System.Drawing.Point(12, 12);
			this.autoUpdate.Size = new System.Drawing.Size(300, 20);
			this.autoUpdate.Text = "Check for updates at start";
			this.showStartPane.Location = new System.Drawing.Point(12, 36);
			this.showStartPane.Size = new System.Drawing.Size(300, 20);
			this.showStartPane.Text = "Show the start page at start";
			this.limitUndo.Location = new System.Drawing.Point(12, 60);
			this.limitUndo.Size = new System.Drawing.Size(300, 20);
			this.limitUndo.Text = "Limit the number of undo steps";
			this.undoLevelsLabel.Location = new System.Drawing.Point(28, 86);
			this.undoLevelsLabel.Size = new System.Drawing.Size(100, 20);
			this.undoLevelsLabel.Text = "Undo steps:";
			this.undoLevels.Location = new System.Drawing.Point(132, 84);
			this.undoLevels.Minimum = 1;
			this.undoLevels.Maximum = 1000;
			this.undoLevels.Size = new System.Drawing.Size(80, 20);
			this.userDirLabel.Location = new System.Drawing.Point(12, 116);
			this.userDirLabel.Size = new System.Drawing.Size(116, 20);
			this.userDirLabel.Text = "User folder:";
			this.userDir.Location = new System.Drawing.Point(132, 114);
			this.userDir.Size = new System.Drawing.Size(220, 20);
			this.encryptionLabel.Location = new System.Drawing.Point(12, 146);
			this.encryptionLabel.Size = new System.Drawing.Size(116, 20);
			this.encryptionLabel.Text = "Save encryption:";
			this.encryption.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.encryption.Location = new System.Drawing.Point(132, 144);
			this.encryption.Size = new System.Drawing.Size(220, 21);
			this.ok.Location = new System.Drawing.Point(196, 182);
			this.ok.Size = new System.Drawing.Size(75, 23);
			this.ok.Text = "OK";
			this.ok.Click += new System.EventHandler(this.ok_Click);
			this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel.Location = new System.Drawing.Point(277, 182);
			this.cancel.Size = new System.Drawing.Size(75, 23);
			this.cancel.Text = "Cancel";
			this.cancel.Click += new System.EventHandler(this.cancel_Click);
			this.AcceptButton = this.ok;
			this.CancelButton = this.cancel;
			this.ClientSize = new System.Drawing.Size(364, 217);
			this.Controls.AddRange(new System.Windows.Forms.Control[] { this.autoUpdate, this.showStartPane, this.limitUndo, this.undoLevelsLabel, this.undoLevels, this.userDirLabel, this.userDir, this.encryptionLabel, this.encryption, this.ok, this.cancel });
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OptionsDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Options";
			this.ResumeLayout(false);
		}
	}
}
