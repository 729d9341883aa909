/*
 * A small dialog that collects a name, a description and an author for a NetSnippet. Save is
 * enabled only while the name box is non-empty. On Save the fields are copied into the snippet,
 * and the user is asked for a file to write the snippet's XML to. Both buttons hide, close and
 * dispose the form, so an instance cannot be shown again.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Jaltavan.Core;


namespace Jaltavan.Synapse
{
	internal class SnipMan : Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.Button cancelButt;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.TextBox snipDesc;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox snipName;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox snipAuth;

		private NetSnippet snip;
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SnipMan));
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.cancelButt = new System.Windows.Forms.Button();
			this.button1 = new System.Windows.Forms.Button();
			this.snipDesc = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.snipName = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.snipAuth = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// imageList1
			// 
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "folder_closed.jpg");
			this.imageList1.Images.SetKeyName(1, "folder_open.gif");
			this.imageList1.Images.SetKeyName(2, "netsnippet.gif");
			// 
			// cancelButt
			// 
			this.cancelButt.Location = new System.Drawing.Point(135, 277);
			this.cancelButt.Name = "cancelButt";
			this.cancelButt.TabIndex = 2;
			this.cancelButt.Text = "Cancel";
			this.cancelButt.Click += new System.EventHandler(this.cancelButt_Click);
			// 
			// button1
			// 
			this.button1.Enabled = false;
			this.button1.Location = new System.Drawing.Point(24, 278);
			this.button1.Name = "button1";
			this.button1.TabIndex = 1;
			this.button1.Text = "Save...";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// snipDesc
			// 
			this.snipDesc.AutoSize = false;
			this.snipDesc.Location = new System.Drawing.Point(24, 132);
			this.snipDesc.Multiline = true;
			this.snipDesc.Name = "snipDesc";
			this.snipDesc.Size = new System.Drawing.Size(187, 133);
			this.snipDesc.TabIndex = 4;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(24, 111);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(64, 14);
			this.label2.TabIndex = 9;
			this.label2.Text = "Description:";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(24, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(38, 14);
			this.label1.TabIndex = 7;
			this.label1.Text = "Name:";
			// 
			// snipName
			// 
			this.snipName.HideSelection = false;
			this.snipName.Location = new System.Drawing.Point(24, 30);
			this.snipName.Name = "snipName";
			this.snipName.Size = new System.Drawing.Size(187, 20);
			this.snipName.TabIndex = 0;
			this.snipName.TextChanged += new System.EventHandler(this.snipName_TextChanged);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(21, 63);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(41, 14);
			this.label3.TabIndex = 12;
			this.label3.Text = "Author:";
			// 
			// snipAuth
			// 
			this.snipAuth.Location = new System.Drawing.Point(24, 84);
			this.snipAuth.Name = "snipAuth";
			this.snipAuth.Size = new System.Drawing.Size(187, 20);
			this.snipAuth.TabIndex = 3;
			this.snipAuth.Text = "Jaltavan";
			// 
			// SnipMan
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(249, 315);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.snipAuth,
																		  this.label3,
																		  this.cancelButt,
																		  this.button1,
																		  this.snipDesc,
																		  this.label2,
																		  this.label1,
																		  this.snipName});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "SnipMan";
			this.Text = "Create New Snippet";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Constructor for data-less form
		/// </summary>
		public SnipMan()
		{
			InitializeComponent();
		}
		public SnipMan(NetSnippet snip)
		{
			InitializeComponent();
			this.snip = snip;
			// The description box starts with a preset text that the user can overwrite.
			snipDesc.Text = "Synapse XML Snippet";
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			// Without a snippet, Save just closes the form. Whether or not the file dialog was
			// confirmed, the form closes afterwards.
			if( snip != null )
			{
				snip.Name = snipName.Text;
				snip.Description = snipDesc.Text;
				snip.Author = snipAuth.Text;

				SaveProject();
			}
			Visible = false;
			Close();
			Dispose();
		}
		public NetSnippet Snippet
		{
			get
			{
				return snip;
			}
			set
			{
				snip = value;
			}
		}

		private void SaveProject()
		{

			// The folder comes from the "Synapse_UserDir" setting, defaulting to a "Jaltavan
			// Synapse" folder under the Personal folder. Any failure to create it is ignored.
			string currentDir = Jaltavan.Core.ConfigManager.GetParam("Synapse_UserDir", Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Jaltavan Synapse");
			if( !System.IO.Directory.Exists(currentDir) )
			{
				try{
					System.IO.Directory.CreateDirectory(currentDir);
				}
				catch
				{
				}
			}
			// The += changes currentDir to the Snippets subfolder inside the condition itself, so
			// the path is extended whether or not that folder already exists.
			if( !System.IO.Directory.Exists(currentDir += @"\Snippets") ) 
			{
				try
				{
					System.IO.Directory.CreateDirectory(currentDir);
				}
				catch
				{
				}
			}
			// If the folder still does not exist after the creation attempts, the dialog opens in
			// the Personal folder instead.
			if( !System.IO.Directory.Exists(currentDir) )
			{
				currentDir = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			}

			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.InitialDirectory = currentDir;
			saveFileDialog.FileName = snip.Name + ".synsnip";
			saveFileDialog.AddExtension = true;
			saveFileDialog.DefaultExt = "synsnip";
			saveFileDialog.Title = "Synapse - Save Snippet";
			saveFileDialog.ValidateNames = true;
			saveFileDialog.Filter = "Synapse Snippet Xml (*.synsnip)|*.synsnip|All files (*.*)|*.*";
			// Only a confirmed dialog writes the file. Cancelling it saves nothing, but the names
			// have already been copied into the snippet.
			if( saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				System.Xml.XmlDocument doc = snip.ToXml();
				doc.Save(saveFileDialog.FileName);
			}
		}

		private void cancelButt_Click(object sender, System.EventArgs e)
		{
			Visible = false;
			Close();
			Dispose();
		}

		private void snipName_TextChanged(object sender, System.EventArgs e)
		{
			if (snipName.Text.Length > 0)
			{
				button1.Enabled = true;
			}
			else
			{
				button1.Enabled = false; 	
			}
		}
	}
}
