/*
 * Runs the delimiter page of a file-import wizard. It turns the ticked delimiters or the typed
 * patterns into a row regex and a column regex, parses the loaded file with them and shows the
 * result in a read-only grid. Choices, patterns and the parsed signal are kept on target: the
 * constructor reads them back and CreateSingal writes them, so a new instance of the page starts
 * from the last saved settings. UpdateDataView runs at construction, on every delimiter toggle and
 * on Apply. Finish parses again from the patterns the last preview stored. Several handlers write
 * the Finish button's enabled state, and whichever runs last decides it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text.RegularExpressions;
	
namespace Jaltavan.Plugins.Data
{
  /// <summary>
  /// Gui for file selection and preview.
  /// </summary>
  public class CVSFileControl2 : System.Windows.Forms.UserControl
  {
    private System.Windows.Forms.Button button2;
    private System.Windows.Forms.Button cancelButton;
    private System.Windows.Forms.Button nextButton;
    private System.Windows.Forms.CheckBox tabcheck;
    private System.Windows.Forms.CheckBox commacheck;
    private System.Windows.Forms.CheckBox semicheck;
    private System.Windows.Forms.CheckBox spacecheck;
    private System.Windows.Forms.CheckBox othercheck;
    private System.Windows.Forms.TextBox otherdelim;
    private System.Windows.Forms.Label label1;
    ///<summary>Required designer variable</summary>
    private System.ComponentModel.Container components = null;

    /// <summary>
    /// Shared store for delimiter choices, patterns, the parsed signal and column names, read and
    /// written by every step of this page.
    /// </summary>
    CVSFileGUI target;
    /// <summary>
    /// Read only by the ReadText fallback in UpdateDataView; parsing itself uses target.Loadedfile.
    /// </summary>
    string fullfile;

    /// <summary>
    /// Preview table, rebuilt on each UpdateDataView and bound to the grid.
    /// </summary>
    System.Data.DataTable theData;

    /// <summary>
    /// Page shown again by Back; its Firstrowdescription decides whether row 0 of the preview
    /// becomes the column headers.
    /// </summary>
    CVSFileControl previous;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.TextBox rowRegex;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.CheckBox advancedCheck;
    private System.Windows.Forms.GroupBox delBox;
    private System.Windows.Forms.GroupBox regexBox;
    private System.Windows.Forms.TextBox colRegex;
    private System.Windows.Forms.Button previewRegxB;
    private System.Windows.Forms.Button finnishButton;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.TextBox vPercent;
    private System.Windows.Forms.DataGridView dataPreview;
    private System.Windows.Forms.Label onlyShowingLabel;

    private System.Drawing.Graphics gra;
    
    public CVSFileControl2(CVSFileGUI target,string fullfile, CVSFileControl previous) 
    {
      // These are assigned before InitializeComponent and the checkbox restores below because any
      // restored value that differs from the designer default fires a CheckedChanged handler, and
      // UpdateDataView then dereferences target and previous.
      this.target=target;
      this.fullfile=fullfile;
      this.previous=previous;
      InitializeComponent();
      gra = this.CreateGraphics();

      spacecheck.Checked =target.Space;
      commacheck.Checked =target.Comma;
      tabcheck.Checked =target.Tab;
      semicheck.Checked =target.Semicolon;
      othercheck.Checked =target.Other;
      otherdelim.Text =target.Osymb;

			if(target.Advanced)
			{
				// Ticking Advanced also fires AdvancedCheck_CheckedChanged, which swaps which
				// group box is enabled.
				advancedCheck.Checked = true;
				rowRegex.Text = target.Regexbyrow;
				colRegex.Text = target.Regexbycol;
			}
			else
			{
				advancedCheck.Checked = false;
			}
			// Runs after the restored patterns are set, because filling the pattern boxes disables
			// Finish and this call sets it again.
			UpdateDataView();
      // Set last, so its TextChanged handler sets Finish from the percentage check and replaces
      // the state UpdateDataView left.
      vPercent.Text = target.PercentAsValidation.ToString();
    }
    

	  private void UpdateDataView()
	  {
      Regex rowR = null;
      Regex colR = null;

      // Called in both modes, so it also sets Finish before the mode is chosen; the checks further
      // down override that.
      string[] delimiters = GetDelimiters();
	    
      // First, form the regex, either from delims or from regexbox
      if(!advancedCheck.Checked)
      {
        // from delims
        string delims = "";
        for(int i = 0; i < delimiters.Length; i++)
        {
          delims += "^"+delimiters[i];
        }
        // A row is each run of characters without CR or LF, so blank lines give no rows.
        rowR = new Regex( "[^\\r\\n]+", RegexOptions.Compiled );
        // The first "^" opens a negated class and each delimiter follows a "^". Comma plus tab
        // gives "[^,^\t^\r^\n*]+". With no box ticked it is "[^\r^\n*]+", so each whole line is
        // one column.
        colR = new Regex( "["+delims+"^\\r^\\n*]+" );
        // Setting these texts fires the TextChanged handlers, which disable Finish. The size check
        // further down enables it again, so it must stay after this.
        rowRegex.Text = rowR.ToString();
        colRegex.Text = colR.ToString();
      }
      else
      {
        // from regexbox
        try
        {
          // In advanced mode the typed patterns are used as they are; an invalid one shows a
          // message and leaves the preview and stored patterns untouched.
          rowR = new Regex(rowRegex.Text);
          colR = new Regex(colRegex.Text);
        }
        catch(System.ArgumentException err)
        {
          MessageBox.Show(this.Parent,"Invalid Regex expression + \n" + err.Message
					,"Regex Error");
          // Returning here leaves RegxRow and RegxCol at their previous values.
          return;
        }
      }
      // Finish rebuilds its regexes from these strings, so it uses the patterns of the last
      // successful preview. It does not read the current text boxes.
      target.RegxRow=rowR.ToString();
      target.RegxCol=colR.ToString();

	    // This signal is used when Finish - button is pressed

			target.Outdata =(Jaltavan.Core.Signal) target.ParseToSignal(target.Loadedfile,rowR,colR,100,target.Skiprows);

			// Only the column count is checked here; the slice keeps rows 0 to Rows and columns 0
			// to 100.
			if (target.Outdata.Columns>100)
			{
        // Cut 100x100 signal for preview
				target.Outdata.Data =target.Outdata.Data[0,target.Outdata.Rows,0,100];
				onlyShowingLabel.Text="Showing the first 100 rows and columns";
			}
			else
			{
				// For example, a parse giving 42 rows reads "Showing the first 42 rows".
				onlyShowingLabel.Text="Showing the first "+target.Outdata.Rows+" rows";
			}
      
      //Next , lets create a datatable for preview.
      if(delimiters.Length>0 || (rowRegex.Text!="" && colRegex.Text!=""))
      {
        // In delimiter mode both pattern boxes were just filled with non-empty patterns, so this
        // branch is always taken there. The ReadText branch is reached only in advanced mode with
        // no delimiter ticked and an empty pattern box.
        theData=Jaltavan.Data.IOUtil.SignalToDataTable(target.Outdata);
      }
      else
      {
        // file was empty :), lets look at the file instead (true signal is empty)
        theData = target.ReadText(fullfile,100);
      }

      // Check if finnish button should be enabled
      if(target.Outdata.Columns>=1 && target.Outdata.Rows>=1)
      {
        // A signal needs at least one row and one column to be submitted, which matches the check
        // in CreateSingal.
        finnishButton.Enabled=true;
      }
      else
      {
        finnishButton.Enabled=false;
      }
		
      // If description used, remember to set column titals
			if(previous.Firstrowdescription && theData.Rows.Count > 0)
			{
			  // Row 0 holds the header text. It becomes the column names and is then removed, so
			  // it is not shown as data.
			  string[] colnames = new string[theData.Columns.Count];
			  for(int i = 0;i < theData.Columns.Count;i++)
			  {
          theData.Columns[i].ColumnName=(string)theData.Rows[0][i];
          colnames[i]=theData.Columns[i].ColumnName;
			  }
			  theData.Rows.Remove(theData.Rows[0]);

			  // ColumnNames is written only when the first row is a description; otherwise its
			  // earlier value stays.
			  target.ColumnNames=colnames;
			}
	    
      dataPreview.AutoResizeColumns();
      try
      {
        // Any exception from binding the table is discarded.
        dataPreview.DataSource=theData;
      }
      catch
      {
      }
	  }
	  /// <summary>
	  /// Also enables Finish only when at least one box is ticked. UpdateDataView later overwrites
	  /// this from the size of the parsed signal.
	  /// </summary>
	  private string[] GetDelimiters()
	  {
	    // Order is fixed as space, comma, semicolon, tab, other; for example Space plus Tab gives
	    // {" ", "\t"}.
	    System.Collections.ArrayList del = new System.Collections.ArrayList();
	    if(spacecheck.Checked)
	    {
	      del.Add(" ");
	    }
	    if(commacheck.Checked)
	    {
	      del.Add(",");
	    }
	    if(semicheck.Checked)
	    {
	      del.Add(";");
	    }
	    if(tabcheck.Checked)
	    {
	      del.Add("\t");
	    }
	    if(othercheck.Checked)
	    {
	      // The typed text is added as it is, even when empty.
	      del.Add(otherdelim.Text);
	    }
	    // Copies the list into a string array, one entry per ticked box.
	    string [] delims = new string[del.Count];
	    for(int i=0;i<del.Count;i++)
	    {
	      delims[i]=(string)del[i];
	    }
      if(delims.Length==0)
      {
        finnishButton.Enabled=false;
      }
      else
      {
        finnishButton.Enabled=true;
      }
	    return delims;
	  }
	  private void CreateSingal()
	  {
	    // Stored on target so that the constructor can restore these choices. Patterns are stored
	    // only in advanced mode, because in delimiter mode they are rebuilt from the boxes.
	    target.Space =spacecheck.Checked;
	    target.Comma =commacheck.Checked;
	    target.Tab =tabcheck.Checked;
	    target.Semicolon =semicheck.Checked;
	    target.Other =othercheck.Checked;
      target.Osymb=otherdelim.Text;
		  if (advancedCheck.Checked)
		  {
			target.Advanced=true;
			target.Regexbyrow=rowRegex.Text;
			target.Regexbycol=colRegex.Text;
		  }
		  else
		  {
			target.Advanced=false;
		  }
		  
		  // Unlike the preview parse, this passes 0 instead of 100.
		  target.Outdata=(Jaltavan.Core.Signal)target.ParseToSignal(target.Loadedfile,new Regex(target.RegxRow),new Regex(target.RegxCol),0,target.Skiprows);
      // On success the owner is told through OnFinishedLoading(true), then the parent container is
      // hidden and disposed, which also disposes this control.
      if(target.Outdata.Columns>=1 && target.Outdata.Rows>=1)
      {
        target.OnFinishedLoading(true);
        Console.WriteLine("Finished Loading");
        this.Parent.Hide();
        this.Parent.Dispose();
      }
      else
      {
        // Refresh the preview so the user sees the empty result behind the message.
        UpdateDataView();
        // The page stays open, so the user can change the delimiters and try again.
        MessageBox.Show("Cannot submit an empty signal.");
      }
      
	  }
	  /// <summary>
	  /// Each delimiter checkbox rebuilds the preview at once, including during construction when a
	  /// restored value differs from the designer default.
	  /// </summary>
	  private void Spacecheck_CheckedChanged(object sender, System.EventArgs e)
	  {
	    UpdateDataView();
	  }

	  private void Commacheck_CheckedChanged(object sender, System.EventArgs e)
	  {
	    UpdateDataView();
	  }

	  private void Semicheck_CheckedChanged(object sender, System.EventArgs e)
	  {
	    UpdateDataView();
	  }

	  private void Tabcheck_CheckedChanged(object sender, System.EventArgs e)
	  {
	    UpdateDataView();
	  }

	  private void Othercheck_CheckedChanged(object sender, System.EventArgs e)
	  {
	    UpdateDataView();
	  }

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      // Only components created through the designer container are released here; child controls
      // are disposed by the base class.
      if( disposing )
      {
        if(components != null)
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
      this.button2 = new System.Windows.Forms.Button();
      this.finnishButton = new System.Windows.Forms.Button();
      this.cancelButton = new System.Windows.Forms.Button();
      this.nextButton = new System.Windows.Forms.Button();
      this.delBox = new System.Windows.Forms.GroupBox();
      this.otherdelim = new System.Windows.Forms.TextBox();
      this.othercheck = new System.Windows.Forms.CheckBox();
      this.spacecheck = new System.Windows.Forms.CheckBox();
      this.semicheck = new System.Windows.Forms.CheckBox();
      this.commacheck = new System.Windows.Forms.CheckBox();
      this.tabcheck = new System.Windows.Forms.CheckBox();
      this.label1 = new System.Windows.Forms.Label();
      this.regexBox = new System.Windows.Forms.GroupBox();
      this.previewRegxB = new System.Windows.Forms.Button();
      this.colRegex = new System.Windows.Forms.TextBox();
      this.label3 = new System.Windows.Forms.Label();
      this.rowRegex = new System.Windows.Forms.TextBox();
      this.label2 = new System.Windows.Forms.Label();
      this.advancedCheck = new System.Windows.Forms.CheckBox();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.label5 = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.vPercent = new System.Windows.Forms.TextBox();
      this.dataPreview = new System.Windows.Forms.DataGridView();
      this.onlyShowingLabel = new System.Windows.Forms.Label();
      this.delBox.SuspendLayout();
      this.regexBox.SuspendLayout();
      this.groupBox1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.dataPreview)).BeginInit();
      this.SuspendLayout();
      // 
      // button2
      // 
      this.button2.Location = new System.Drawing.Point(208, 296);
      this.button2.Name = "button2";
      this.button2.Size = new System.Drawing.Size(75, 23);
      this.button2.TabIndex = 19;
      this.button2.Text = "< &Back";
      this.button2.Click += new System.EventHandler(this.Button2_Click);
      // 
      // finnishButton
      // 
      this.finnishButton.Enabled = false;
      this.finnishButton.Location = new System.Drawing.Point(384, 296);
      this.finnishButton.Name = "finnishButton";
      this.finnishButton.Size = new System.Drawing.Size(75, 23);
      this.finnishButton.TabIndex = 18;
      this.finnishButton.Text = "&Finish";
      this.finnishButton.Click += new System.EventHandler(this.Button1_Click);
      // 
      // cancelButton
      // 
      this.cancelButton.Location = new System.Drawing.Point(120, 296);
      this.cancelButton.Name = "cancelButton";
      this.cancelButton.Size = new System.Drawing.Size(75, 23);
      this.cancelButton.TabIndex = 17;
      this.cancelButton.Text = "Can&cel";
      this.cancelButton.Click += new System.EventHandler(this.CancelButton_Click);
      // 
      // nextButton
      // 
      this.nextButton.Enabled = false;
      this.nextButton.Location = new System.Drawing.Point(296, 296);
      this.nextButton.Name = "nextButton";
      this.nextButton.Size = new System.Drawing.Size(75, 23);
      this.nextButton.TabIndex = 16;
      this.nextButton.Text = "&Next >";
      // 
      // delBox
      // 
      this.delBox.Controls.Add(this.otherdelim);
      this.delBox.Controls.Add(this.othercheck);
      this.delBox.Controls.Add(this.spacecheck);
      this.delBox.Controls.Add(this.semicheck);
      this.delBox.Controls.Add(this.commacheck);
      this.delBox.Controls.Add(this.tabcheck);
      this.delBox.ForeColor = System.Drawing.SystemColors.ActiveCaption;
      this.delBox.Location = new System.Drawing.Point(4, 47);
      this.delBox.Name = "delBox";
      this.delBox.Size = new System.Drawing.Size(168, 108);
      this.delBox.TabIndex = 20;
      this.delBox.TabStop = false;
      this.delBox.Text = "Delimiters";
      // 
      // otherdelim
      // 
      this.otherdelim.Location = new System.Drawing.Point(72, 79);
      this.otherdelim.Name = "otherdelim";
      this.otherdelim.Size = new System.Drawing.Size(24, 20);
      this.otherdelim.TabIndex = 5;
      // 
      // othercheck
      // 
      this.othercheck.ForeColor = System.Drawing.SystemColors.ControlText;
      this.othercheck.Location = new System.Drawing.Point(8, 77);
      this.othercheck.Name = "othercheck";
      this.othercheck.Size = new System.Drawing.Size(56, 24);
      this.othercheck.TabIndex = 4;
      this.othercheck.Text = "Other";
      this.othercheck.CheckedChanged += new System.EventHandler(this.Othercheck_CheckedChanged);
      // 
      // spacecheck
      // 
      this.spacecheck.Checked = true;
      this.spacecheck.CheckState = System.Windows.Forms.CheckState.Checked;
      this.spacecheck.ForeColor = System.Drawing.SystemColors.ControlText;
      this.spacecheck.Location = new System.Drawing.Point(8, 20);
      this.spacecheck.Margin = new System.Windows.Forms.Padding(3, 3, 3, 1);
      this.spacecheck.Name = "spacecheck";
      this.spacecheck.Size = new System.Drawing.Size(56, 24);
      this.spacecheck.TabIndex = 3;
      this.spacecheck.Text = "Space";
      this.spacecheck.CheckedChanged += new System.EventHandler(this.Spacecheck_CheckedChanged);
      // 
      // semicheck
      // 
      this.semicheck.ForeColor = System.Drawing.SystemColors.ControlText;
      this.semicheck.Location = new System.Drawing.Point(72, 48);
      this.semicheck.Margin = new System.Windows.Forms.Padding(3, 1, 3, 3);
      this.semicheck.Name = "semicheck";
      this.semicheck.Size = new System.Drawing.Size(80, 24);
      this.semicheck.TabIndex = 2;
      this.semicheck.Text = "Semicolon";
      this.semicheck.CheckedChanged += new System.EventHandler(this.Semicheck_CheckedChanged);
      // 
      // commacheck
      // 
      this.commacheck.Checked = true;
      this.commacheck.CheckState = System.Windows.Forms.CheckState.Checked;
      this.commacheck.ForeColor = System.Drawing.SystemColors.ControlText;
      this.commacheck.Location = new System.Drawing.Point(72, 20);
      this.commacheck.Margin = new System.Windows.Forms.Padding(3, 3, 3, 2);
      this.commacheck.Name = "commacheck";
      this.commacheck.Size = new System.Drawing.Size(64, 24);
      this.commacheck.TabIndex = 1;
      this.commacheck.Text = "Comma";
      this.commacheck.CheckedChanged += new System.EventHandler(this.Commacheck_CheckedChanged);
      // 
      // tabcheck
      // 
      this.tabcheck.Checked = true;
      this.tabcheck.CheckState = System.Windows.Forms.CheckState.Checked;
      this.tabcheck.ForeColor = System.Drawing.SystemColors.ControlText;
      this.tabcheck.Location = new System.Drawing.Point(8, 48);
      this.tabcheck.Margin = new System.Windows.Forms.Padding(3, 2, 3, 3);
      this.tabcheck.Name = "tabcheck";
      this.tabcheck.Size = new System.Drawing.Size(56, 24);
      this.tabcheck.TabIndex = 0;
      this.tabcheck.Text = "Tab";
      this.tabcheck.CheckedChanged += new System.EventHandler(this.Tabcheck_CheckedChanged);
      // 
      // label1
      // 
      this.label1.Location = new System.Drawing.Point(10, 4);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(296, 40);
      this.label1.TabIndex = 21;
      this.label1.Text = "This screen lets you select the delimiter your data contains. You can se a previ" +
          "ew of the result below.";
      // 
      // regexBox
      // 
      this.regexBox.Controls.Add(this.previewRegxB);
      this.regexBox.Controls.Add(this.colRegex);
      this.regexBox.Controls.Add(this.label3);
      this.regexBox.Controls.Add(this.rowRegex);
      this.regexBox.Controls.Add(this.label2);
      this.regexBox.Enabled = false;
      this.regexBox.ForeColor = System.Drawing.SystemColors.ActiveCaption;
      this.regexBox.Location = new System.Drawing.Point(178, 47);
      this.regexBox.Name = "regexBox";
      this.regexBox.Size = new System.Drawing.Size(281, 108);
      this.regexBox.TabIndex = 23;
      this.regexBox.TabStop = false;
      this.regexBox.Text = "Regular Expressions";
      // 
      // previewRegxB
      // 
      this.previewRegxB.ForeColor = System.Drawing.SystemColors.ControlText;
      this.previewRegxB.Location = new System.Drawing.Point(7, 79);
      this.previewRegxB.Margin = new System.Windows.Forms.Padding(3, 1, 3, 3);
      this.previewRegxB.Name = "previewRegxB";
      this.previewRegxB.Size = new System.Drawing.Size(96, 23);
      this.previewRegxB.TabIndex = 4;
      this.previewRegxB.Text = "&Apply";
      this.previewRegxB.Click += new System.EventHandler(this.PreviewRegxB_Click);
      // 
      // colRegex
      // 
      this.colRegex.Location = new System.Drawing.Point(104, 56);
      this.colRegex.Margin = new System.Windows.Forms.Padding(3, 3, 3, 2);
      this.colRegex.Name = "colRegex";
      this.colRegex.Size = new System.Drawing.Size(160, 20);
      this.colRegex.TabIndex = 3;
      this.colRegex.TextChanged += new System.EventHandler(this.ColRegex_TextChanged);
      // 
      // label3
      // 
      this.label3.ForeColor = System.Drawing.SystemColors.ControlText;
      this.label3.Location = new System.Drawing.Point(8, 56);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(88, 16);
      this.label3.TabIndex = 2;
      this.label3.Text = "Select Element:";
      // 
      // rowRegex
      // 
      this.rowRegex.Location = new System.Drawing.Point(104, 24);
      this.rowRegex.Name = "rowRegex";
      this.rowRegex.Size = new System.Drawing.Size(160, 20);
      this.rowRegex.TabIndex = 1;
      this.rowRegex.TextChanged += new System.EventHandler(this.RowRegex_TextChanged);
      // 
      // label2
      // 
      this.label2.ForeColor = System.Drawing.SystemColors.ControlText;
      this.label2.Location = new System.Drawing.Point(8, 24);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(72, 16);
      this.label2.TabIndex = 0;
      this.label2.Text = "Select Row:";
      // 
      // advancedCheck
      // 
      this.advancedCheck.Location = new System.Drawing.Point(312, 16);
      this.advancedCheck.Name = "advancedCheck";
      this.advancedCheck.Size = new System.Drawing.Size(88, 24);
      this.advancedCheck.TabIndex = 24;
      this.advancedCheck.Text = "Advanced";
      this.advancedCheck.CheckedChanged += new System.EventHandler(this.AdvancedCheck_CheckedChanged);
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.Add(this.label5);
      this.groupBox1.Controls.Add(this.label4);
      this.groupBox1.Controls.Add(this.vPercent);
      this.groupBox1.Location = new System.Drawing.Point(4, 161);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(270, 35);
      this.groupBox1.TabIndex = 25;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "Validation";
      // 
      // label5
      // 
      this.label5.AutoSize = true;
      this.label5.Location = new System.Drawing.Point(72, 15);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(26, 13);
      this.label5.TabIndex = 2;
      this.label5.Text = "Use";
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(143, 15);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(117, 13);
      this.label4.TabIndex = 1;
      this.label4.Text = "% of data for validation.";
      // 
      // vPercent
      // 
      this.vPercent.Location = new System.Drawing.Point(103, 12);
      this.vPercent.Name = "vPercent";
      this.vPercent.Size = new System.Drawing.Size(33, 17);
      this.vPercent.TabIndex = 0;
      this.vPercent.TextChanged += new System.EventHandler(this.vPercent_TextChanged);
      // 
      // dataPreview
      // 
      this.dataPreview.AllowUserToAddRows = false;
      this.dataPreview.AllowUserToDeleteRows = false;
      this.dataPreview.Location = new System.Drawing.Point(4, 202);
      this.dataPreview.Name = "dataPreview";
      this.dataPreview.ReadOnly = true;
      this.dataPreview.Size = new System.Drawing.Size(472, 88);
      this.dataPreview.TabIndex = 17;
      this.dataPreview.Text = "dataGridView1";
      // 
      // onlyShowingLabel
      // 
      this.onlyShowingLabel.AutoSize = true;
      this.onlyShowingLabel.BackColor = System.Drawing.Color.Transparent;
      this.onlyShowingLabel.Location = new System.Drawing.Point(280, 183);
      this.onlyShowingLabel.Name = "onlyShowingLabel";
      this.onlyShowingLabel.Size = new System.Drawing.Size(197, 13);
      this.onlyShowingLabel.TabIndex = 26;
      this.onlyShowingLabel.Text = "Showing the first 100 columns and rows:";
      // 
      // CVSFileControl2
      // 
      this.Controls.Add(this.onlyShowingLabel);
      this.Controls.Add(this.dataPreview);
      this.Controls.Add(this.groupBox1);
      this.Controls.Add(this.advancedCheck);
      this.Controls.Add(this.regexBox);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.delBox);
      this.Controls.Add(this.button2);
      this.Controls.Add(this.finnishButton);
      this.Controls.Add(this.cancelButton);
      this.Controls.Add(this.nextButton);
      this.Name = "CVSFileControl2";
      this.Size = new System.Drawing.Size(488, 336);
      this.delBox.ResumeLayout(false);
      this.delBox.PerformLayout();
      this.regexBox.ResumeLayout(false);
      this.regexBox.PerformLayout();
      this.groupBox1.ResumeLayout(false);
      this.groupBox1.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.dataPreview)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion

    private void Button1_Click(object sender, System.EventArgs e)
    {
      // Finish saves the choices and parses the whole file; see CreateSingal.
      CreateSingal();
    }

    private void CancelButton_Click(object sender, System.EventArgs e)
    {
      // Cancel closes the container without calling OnFinishedLoading, so target keeps whatever
      // the last preview wrote to it.
      this.Parent.Hide();
      this.Parent.Dispose();
    }

    private void Button2_Click(object sender, System.EventArgs e)
    {
      // The wait cursor covers the hand-off; it is reset once this page is disposed.
      Cursor.Current = Cursors.WaitCursor;
      this.Hide();
      // Moves the previous page into this page's container before this one is disposed.
      this.previous.Parent=this.Parent;
      this.previous.Show();
      this.Dispose();
      Cursor.Current = Cursors.Default;
    }

	private void AdvancedCheck_CheckedChanged(object sender, System.EventArgs e)
	{
    // Switching mode does not refresh the preview. In advanced mode, typed patterns take effect
    // only through Apply.
    if(advancedCheck.Checked)
    {
      delBox.Enabled=false;
      regexBox.Enabled=true;
    }
    else
    {
      delBox.Enabled=true;
      regexBox.Enabled=false;
    }
	}

	private void PreviewRegxB_Click(object sender, System.EventArgs e)
	{
	    UpdateDataView();
	}

    /// <summary>
    /// Finish stays disabled until Apply parses the file again with the new pattern.
    /// </summary>
    private void RowRegex_TextChanged(object sender, System.EventArgs e)
    {
        // Finnish-button should be disabled after change of regex box.
        finnishButton.Enabled=false;
    }

    /// <summary>
    /// Same rule as RowRegex_TextChanged: an edited pattern needs Apply before Finish.
    /// </summary>
    private void ColRegex_TextChanged(object sender, System.EventArgs e)
    {
        finnishButton.Enabled=false;
    }

    private void vPercent_TextChanged(object sender, System.EventArgs e)
    {
      int percentVal;
      // Accepts whole numbers from 0 to 100 inclusive. For example, "50" is stored, while "101" or
      // an empty box turns red and leaves target unchanged.
      if (Int32.TryParse(vPercent.Text, out percentVal) &&
          percentVal >= 0 && percentVal <= 100) 
      {
        vPercent.ForeColor = System.Drawing.Color.Black;
        // This can enable Finish even when the preview parse was empty; CreateSingal still refuses
        // an empty signal.
        finnishButton.Enabled = true;
        target.PercentAsValidation = percentVal;
      }
      else
      {
        vPercent.ForeColor = System.Drawing.Color.Red;
        // An invalid percentage blocks Finish until the box holds a whole number from 0 to 100
        // again.
        finnishButton.Enabled = false;
      }
    }
  }
}
