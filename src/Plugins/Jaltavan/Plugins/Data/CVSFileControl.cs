namespace Jaltavan.Plugins.Data
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.IO;
	using System.Data;

	/// <summary>
	/// Summary description for CVSFileControl.
	/// </summary> 

	public class CVSFileControl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Label fnameL;
		private System.Windows.Forms.TextBox fname;
		private System.Windows.Forms.Button browseButton;
		private System.Windows.Forms.GroupBox datatypeBox;
		private System.Windows.Forms.RadioButton enumerateRadio;
		private System.Windows.Forms.RadioButton removeRadio;
		private System.Windows.Forms.Button nextButton;
		private System.ComponentModel.Container components;
		private CVSFileGUI target;
		private NumericUpDown rowskip;
		private String fullfile;
		private DataGridView dataPreview;
		private RadioButton expandRadio;
		private bool firstrowdescription;
		private bool urlMode;
		
		// constructor
		public CVSFileControl(CVSFileGUI target) 
		{
			// Must be set before the filename and radio buttons below are changed, because both
			// fire handlers that read and write target.
			this.target = target;
			InitializeComponent();

			// Disable all GUI elements until the file is specified
			ElementsEnable(false);

			// We place the filename from the previous instantiation in the text field
			fname.Text = target.Filename;

			// adjust the different expansion mode radio box selection

			switch (target.ExpMode)
			{
				case ExpansionMode.Remove: removeRadio.Checked = true; break;
				case ExpansionMode.Enumerate: enumerateRadio.Checked = true; break;
				case ExpansionMode.Expand: expandRadio.Checked = true; break;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.datatypeBox = new System.Windows.Forms.GroupBox();
			this.enumerateRadio = new System.Windows.Forms.RadioButton();
			this.removeRadio = new System.Windows.Forms.RadioButton();
			this.label2 = new System.Windows.Forms.Label();
			this.button1 = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.nextButton = new System.Windows.Forms.Button();
			this.fnameL = new System.Windows.Forms.Label();
			this.fname = new System.Windows.Forms.TextBox();
			this.browseButton = new System.Windows.Forms.Button();
			this.rowskip = new System.Windows.Forms.NumericUpDown();
			this.dataPreview = new System.Windows.Forms.DataGridView();
			this.expandRadio = new System.Windows.Forms.RadioButton();
			this.datatypeBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.rowskip)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataPreview)).BeginInit();
			this.SuspendLayout();
			// 
			// datatypeBox
			// 
			this.datatypeBox.Controls.Add(this.expandRadio);
			this.datatypeBox.Controls.Add(this.enumerateRadio);
			this.datatypeBox.Controls.Add(this.removeRadio);
			this.datatypeBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.datatypeBox.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.datatypeBox.Location = new System.Drawing.Point(8, 56);
			this.datatypeBox.Name = "datatypeBox";
			this.datatypeBox.Size = new System.Drawing.Size(451, 96);
			this.datatypeBox.TabIndex = 0;
			this.datatypeBox.TabStop = false;
			this.datatypeBox.Text = "String variable handling";
			// 
			// enumerateRadio
			// 
			this.enumerateRadio.AutoSize = true;
			this.enumerateRadio.ForeColor = System.Drawing.SystemColors.ControlText;
			this.enumerateRadio.Location = new System.Drawing.Point(6, 41);
			this.enumerateRadio.Name = "enumerateRadio";
			this.enumerateRadio.Size = new System.Drawing.Size(335, 17);
			this.enumerateRadio.TabIndex = 1;
			this.enumerateRadio.Text = "Enumerate      Each unique string gets assigned a unique number.";
			this.enumerateRadio.CheckedChanged += new System.EventHandler(this.expandRadio_CheckedChanged);
			// 
			// removeRadio
			// 
			this.removeRadio.AutoSize = true;
			this.removeRadio.ForeColor = System.Drawing.SystemColors.ControlText;
			this.removeRadio.Location = new System.Drawing.Point(6, 19);
			this.removeRadio.Name = "removeRadio";
			this.removeRadio.Size = new System.Drawing.Size(313, 17);
			this.removeRadio.TabIndex = 0;
			this.removeRadio.Text = "Remove          Removes all features that contain string literals";
			this.removeRadio.CheckedChanged += new System.EventHandler(this.expandRadio_CheckedChanged);
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label2.Location = new System.Drawing.Point(8, 160);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(120, 16);
			this.label2.TabIndex = 1;
			this.label2.Text = "First Row to Read:";
			// 
			// button1
			// 
			this.button1.Enabled = false;
			this.button1.Location = new System.Drawing.Point(384, 296);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 8;
			this.button1.Text = "&Finish";
			// 
			// cancelButton
			// 
			this.cancelButton.Location = new System.Drawing.Point(120, 296);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 7;
			this.cancelButton.Text = "Can&cel";
			this.cancelButton.Click += new System.EventHandler(this.CancelButton_Click);
			// 
			// nextButton
			// 
			this.nextButton.Location = new System.Drawing.Point(296, 296);
			this.nextButton.Name = "nextButton";
			this.nextButton.Size = new System.Drawing.Size(75, 23);
			this.nextButton.TabIndex = 6;
			this.nextButton.Text = "&Next >";
			this.nextButton.Click += new System.EventHandler(this.NextButton_Click);
			// 
			// fnameL
			// 
			this.fnameL.Location = new System.Drawing.Point(16, 16);
			this.fnameL.Name = "fnameL";
			this.fnameL.Size = new System.Drawing.Size(64, 16);
			this.fnameL.TabIndex = 11;
			this.fnameL.Text = "File name:";
			// 
			// fname
			// 
			this.fname.Location = new System.Drawing.Point(80, 16);
			this.fname.Name = "fname";
			this.fname.Size = new System.Drawing.Size(256, 20);
			this.fname.TabIndex = 12;
			this.fname.TextChanged += new System.EventHandler(this.Fname_TextChanged);
			// 
			// browseButton
			// 
			this.browseButton.Location = new System.Drawing.Point(352, 16);
			this.browseButton.Name = "browseButton";
			this.browseButton.Size = new System.Drawing.Size(75, 23);
			this.browseButton.TabIndex = 13;
			this.browseButton.Text = "Browse...";
			this.browseButton.Click += new System.EventHandler(this.BrowseButton_Click);
			// 
			// rowskip
			// 
			this.rowskip.Location = new System.Drawing.Point(144, 158);
			this.rowskip.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.rowskip.Name = "rowskip";
			this.rowskip.Size = new System.Drawing.Size(40, 20);
			this.rowskip.TabIndex = 15;
			this.rowskip.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.rowskip.ValueChanged += new System.EventHandler(this.Rowskip_ValueChanged);
			// 
			// dataPreview
			// 
			this.dataPreview.AllowUserToAddRows = false;
			this.dataPreview.AllowUserToDeleteRows = false;
			this.dataPreview.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
			this.dataPreview.Location = new System.Drawing.Point(4, 194);
			this.dataPreview.Name = "dataPreview";
			this.dataPreview.ReadOnly = true;
			this.dataPreview.Size = new System.Drawing.Size(455, 83);
			this.dataPreview.TabIndex = 16;
			this.dataPreview.Text = "dataGridView1";
			// 
			// expandRadio
			// 
			this.expandRadio.AutoSize = true;
			this.expandRadio.Checked = true;
			this.expandRadio.ForeColor = System.Drawing.SystemColors.ControlText;
			this.expandRadio.Location = new System.Drawing.Point(6, 66);
			this.expandRadio.Name = "expandRadio";
			this.expandRadio.Size = new System.Drawing.Size(331, 17);
			this.expandRadio.TabIndex = 1;
			this.expandRadio.TabStop = true;
			this.expandRadio.Text = "Expand           Each unique string results in a new binary feature. ";
			this.expandRadio.CheckedChanged += new System.EventHandler(this.expandRadio_CheckedChanged);
			// 
			// CVSFileControl
			// 
			this.Controls.Add(this.dataPreview);
			this.Controls.Add(this.rowskip);
			this.Controls.Add(this.browseButton);
			this.Controls.Add(this.fname);
			this.Controls.Add(this.fnameL);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.nextButton);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.datatypeBox);
			this.Name = "CVSFileControl";
			this.Size = new System.Drawing.Size(488, 336);
			this.datatypeBox.ResumeLayout(false);
			this.datatypeBox.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.rowskip)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataPreview)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// OpenCSVFile
		/// 
		/// Opens a .txt file
		/// </summary>

		private void OpenCSVFile()
		{
			OpenFileDialog openFileDialog1 = new OpenFileDialog();

			openFileDialog1.CheckFileExists = true;
			openFileDialog1.DefaultExt = "txt";
			openFileDialog1.Title = "Open Text File";

			if(openFileDialog1.ShowDialog() == DialogResult.OK)
			{
				fname.Text = openFileDialog1.FileName;
			}
		}

		/// <summary>
		/// Enables or disables gui elements from the first part of the dialog
		/// </summary>
		private void ElementsEnable(bool enable)
		{
			// The file name box, Browse and Cancel are left enabled so the user can always pick
			// another file or leave.
			dataPreview.Enabled = enable;
			fnameL.Enabled = enable;
			datatypeBox.Enabled = enable;
			removeRadio.Enabled = enable;
			rowskip.Enabled = enable;
			nextButton.Enabled = enable;
		}

		private void NextButton_Click(object sender, System.EventArgs e)
		{
			CVSFileControl2 wiz2;
			try
			{
				// The next page is built before this one is hidden, so any failure in its
				// constructor leaves this page showing with its controls disabled.
				wiz2 = new CVSFileControl2(target,fullfile,this);
			}
			catch (Exception)
			{
				MessageBox.Show("Unable to read file. Make sure that the file is consistently delimited.");
				ElementsEnable(false);
				return;
			}
			// Shares this page's parent so the next page takes its place in the same container.
			wiz2.Parent = this.Parent;
			wiz2.Show();
			this.Hide();
		}

		private void BrowseButton_Click(object sender, System.EventArgs e)
		{
			// If we are in http mode, then we load a URL, otherwise we have to open a .txt file
            				if (this.urlMode == false)
            				{
              					// Choosing a file sets fname.Text, and that change runs
              					// Fname_TextChanged, which loads the preview.
              					OpenCSVFile();
            				}
            				else
            				{
							// We'll keep track of local file name
				            ElementsEnable(true);
                            // In URL mode Filename holds the URL text rather than a local path.
                            target.Filename = fname.Text;

				            // Set the file name to loadedfile, so that we prohibit the plugin to redownload the same thing after prompting
                            target.Loadedfile = target.ReadTextFile(fname.Text);
				            // We have to initialize a datatable (we know that loadedfile is good here)
				            DataTable data = target.ReadText(target.Loadedfile);
				            // We add this data to the datapreview grid
				            dataPreview.DataSource = data;


				            // Now, we get back the data, which has to have more than one row
                            if (data.Rows.Count <= 1)
                            {
                            	// A result of one row or none disables Next, although the preview
                            	// stays bound to it.
                            	ElementsEnable(false);
                            }
			
            		}
		}

		// Everytime someone changes the file name, we check if the file exists
		// If it does, we enable the next button
		private void Fname_TextChanged(object sender, System.EventArgs e)
		{
			// We reset the urlmode, and switchebrowse button

			urlMode = false;
			// Every edit first falls back to file mode; the URL check further down runs last, so a
			// well-formed absolute URL switches the button to Load.
			this.SwitchBrowse();

					// If we are in local file mode, we use the File.Exists function
					if (System.IO.File.Exists(fname.Text))
					{
						ElementsEnable(true);

						// We'll keep track of local filepath
                                                target.Filename = fname.Text;

						// Set the file name to loadedFile
                                                target.Loadedfile = target.ReadTextFile(fname.Text);
						DataTable data = target.ReadText(target.Loadedfile);
						dataPreview.DataSource = data;
						
					}
					else
					{
						// if the file doesn't exists, we disable all gui elements (except fname and finish buttons)

                                		ElementsEnable(false);
					}

			// If we have a URL instead, we want to turn on the http mode
		               if (System.Uri.IsWellFormedUriString(fname.Text,System.UriKind.Absolute) == true)
                                {
                                        this.urlMode = true;
                                        this.SwitchBrowse();
                                }
        
		}

		private void SwitchBrowse()
		{
			// If we have to fetch a URL, we don't want to open a file
                        // If we have a URL we'll have to load it, otherwise only browse

                        if (this.urlMode == true)  { this.browseButton.Text = "Load"; }
                        else { this.browseButton.Text = "Browse..."; }

		}

		private void CancelButton_Click(object sender, System.EventArgs e)
		{
			// Hidden first so it disappears even if Dispose throws; any exception from Dispose is
			// ignored.
			this.Parent.Hide();
			try
			{
				this.Parent.Dispose();
			}
			catch {};
		}

		private void Rowskip_ValueChanged(object sender, System.EventArgs e)
		{
			// The spinner is 1-based with a minimum of 1, while Skiprows counts the rows to skip,
			// so a first row of 3 gives Skiprows 2 and the default 1 gives 0.
			this.target.Skiprows = (int) rowskip.Value - 1;
		}

		public bool Firstrowdescription
		{
			set { firstrowdescription = value; }
			get { return firstrowdescription; }
		}

		private void expandRadio_CheckedChanged(object sender, EventArgs e)
		{
			// Reads all three buttons rather than the sender, so whichever button is checked when
			// the event fires decides ExpMode.
			if (expandRadio.Checked == true) { target.ExpMode = ExpansionMode.Expand; }
			if (enumerateRadio.Checked == true) { target.ExpMode = ExpansionMode.Enumerate; }
			if (removeRadio.Checked == true) { target.ExpMode = ExpansionMode.Remove; }

		}
	}
}
