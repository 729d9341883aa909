/*
 * Lets a wizard page choose the input or output data unit for its owning LoadDataStage. The
 * constructor labels the panel for one role and reflects any unit the stage already holds. The
 * import handler opens a format picker in a modal dialog and takes the unit it loaded. It stores
 * that unit on the stage and re-enables the stage's button through WButtonState[2] and
 * OnButtonModeChangeEvent. For outputs, a unit whose TrainingSet row count differs from the
 * input's is stored only after the user confirms.
 */
using System;
using System.Windows.Forms;
using Jaltavan.Data;
using Jaltavan.Synapse;

namespace Jaltavan.ProtoWizard
{
	/// <summary>
	/// A wizard panel that lets the user import the input or the output data from a supported data source.
	/// </summary>
	public class SelectInDataPanel : UserControl
	{
                /// <summary>
                /// Passed on to each SelectIFrame so it can refresh its list once a load finishes.
                /// </summary>
                InputManager inp;
                DataUnit loadedDU;
                /// <summary>
                /// Chooses the role for the panel's lifetime: true writes daddy.InData, false
                /// writes daddy.OutData.
                /// </summary>
                bool inputs = true;
                /// <summary>
                /// Owning stage; the panel reads and writes its InData, OutData and WButtonState.
                /// </summary>
                LoadDataStage daddy;
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.GroupBox mainBox;
		private System.Windows.Forms.Button importButton;
		private System.Windows.Forms.Label selectedDULabel;
		private System.Windows.Forms.Label duLab;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Button sameAsInput;

                /// <summary>
                /// Default no param initializer, you should never call this.
                /// </summary>
		public SelectInDataPanel()
		{
			InitializeComponent();
		}

                /// <summary>
                /// Initializes the panel.
                /// </summary>
                /// <param name="daddy">The <code>LoadDataStage</code> that has instantiated the panel.</param>
                /// <param name="inman">An <code>InputManager</code>.</param>
                /// <param name="inputs"><code>true</code> if inputs are being chosen, <code>false</code> if outputs.</param>
                public SelectInDataPanel(LoadDataStage daddy, InputManager inman, bool inputs)
                    : this()
		{
			inp = inman;
                        this.inputs = inputs;
                        this.daddy = daddy;
                        // The constructor only clears WButtonState[2] and does not call
                        // OnButtonModeChangeEvent, so the stage must read the state itself after
                        // creating the panel.
                        if (inputs)
                        {
                            sameAsInput.Visible = false;
                            mainBox.Text = "Select Input Data";
                            duLab.Text = "Input Data Unit:";
                            if (daddy.InData == null)
                            {
                                daddy.WButtonState[2] = false;
                            }
                            else
                            {
                                selectedDULabel.Text = daddy.InData.Name;
                            }
                        }
                        else
                        {
                            sameAsInput.Visible = true;
                            mainBox.Text = "Select Output Data";
                            duLab.Text = "Output Data Unit:";
                            if (daddy.OutData == null)
                            {
                                daddy.WButtonState[2] = false;
                            }
                            else
                            {
                                selectedDULabel.Text = daddy.OutData.Name;
                            }
                        }
		}

        /// <summary>
        /// Called when the user presses the "Import data" button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
		private void importButton_Click(object sender, EventArgs e)
		{
			// Passing false keeps the loaded unit out of GSysLib.Context.DataUnits, so it lives
			// only on this stage.
			SelectIFrame isel = new SelectIFrame(inp, false);
			SelectiForm tiss = new SelectiForm();
			isel.Parent = tiss;
			tiss.ShowDialog();
			// ShowDialog blocks until the dialog closes, so LoadedUnit is final here; it is null
			// when the user cancelled or no load finished.
			loadedDU = isel.LoadedUnit;
                        if (inputs)
                        {
                            if (loadedDU != null)
                                daddy.InData = loadedDU;
                        }
                        else
                        {
                            try
                            {
                                if (loadedDU != null)
                                {
                                    // For example, 120 output rows against 100 input rows raise
                                    // the prompt. No is the default button, so pressing Enter
                                    // keeps the previous output.
                                    if (loadedDU.TrainingSet.Rows != daddy.InData.TrainingSet.Rows)
                                    {
                                        DialogResult r = System.Windows.Forms.MessageBox.Show("Selected data does not have the same\nnumber of samples as the previously chosen input data.\nAre you sure you want to import it?", "Incorrect samples", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button2);
                                        if (r == DialogResult.No)
                                        {
                                            return;
                                        }
                                    }
                                    daddy.OutData = loadedDU;
                                }
                            }
                            catch
                            {
                                // Any exception in this block ends the handler without storing the
                                // unit or touching the label, for example when daddy.InData is
                                // null.
                                return;
                            }
                        }
			// Only reached when the unit was stored or was null, because the No answer and
			// exceptions return early.
			if (loadedDU != null)
			{
				selectedDULabel.Text = loadedDU.Name;
				// Setting the state alone does not update the stage; OnButtonModeChangeEvent must
				// follow so it picks up the change.
				daddy.WButtonState[2] = true;
				daddy.OnButtonModeChangeEvent();
			}
		}

		private void sameAsInput_Click(object sender, EventArgs e)
		{
                    // Output and input then refer to the same DataUnit object. The button is
                    // visible only in output mode.
                    daddy.OutData = daddy.InData;
                    selectedDULabel.Text = daddy.OutData.Name;
                    daddy.WButtonState[2] = true;
                    daddy.OnButtonModeChangeEvent();
                }

        /// <summary>
        /// The <code>DataUnit</code> last loaded with the "Import data" button, or <code>null</code> if none was loaded.
        /// </summary>
                public DataUnit LoadedDU { get { return loadedDU; } }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// components is never assigned in this class, so disposal rests on base.Dispose
			// releasing the child controls.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainBox = new System.Windows.Forms.GroupBox();
			this.sameAsInput = new System.Windows.Forms.Button();
			this.label5 = new System.Windows.Forms.Label();
			this.importButton = new System.Windows.Forms.Button();
			this.selectedDULabel = new System.Windows.Forms.Label();
			this.duLab = new System.Windows.Forms.Label();
			this.mainBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainBox
			// 
			this.mainBox.BackColor = System.Drawing.Color.WhiteSmoke;
			this.mainBox.Controls.Add(this.sameAsInput);
			this.mainBox.Controls.Add(this.label5);
			this.mainBox.Controls.Add(this.importButton);
			this.mainBox.Controls.Add(this.selectedDULabel);
			this.mainBox.Controls.Add(this.duLab);
			this.mainBox.Location = new System.Drawing.Point(4, 4);
			this.mainBox.Name = "mainBox";
			this.mainBox.Size = new System.Drawing.Size(451, 146);
			this.mainBox.TabIndex = 3;
			this.mainBox.TabStop = false;
			this.mainBox.Text = "Select Input Data";
			// 
			// sameAsInput
			// 
			this.sameAsInput.Location = new System.Drawing.Point(261, 102);
			this.sameAsInput.Name = "sameAsInput";
			this.sameAsInput.Size = new System.Drawing.Size(115, 23);
			this.sameAsInput.TabIndex = 9;
			this.sameAsInput.Text = "Same as input";
			this.sameAsInput.UseVisualStyleBackColor = true;
			this.sameAsInput.Click += new System.EventHandler(this.sameAsInput_Click);
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(71, 25);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(335, 13);
			this.label5.TabIndex = 8;
			this.label5.Text = "Click on \"Import data\" to get input data from a supported data source.";
			// 
			// importButton
			// 
			this.importButton.Location = new System.Drawing.Point(72, 102);
			this.importButton.Name = "importButton";
			this.importButton.Size = new System.Drawing.Size(168, 23);
			this.importButton.TabIndex = 5;
			this.importButton.Text = "Import data...";
			this.importButton.UseVisualStyleBackColor = true;
			this.importButton.Click += new System.EventHandler(this.importButton_Click);
			// 
			// selectedDULabel
			// 
			this.selectedDULabel.AutoSize = true;
			this.selectedDULabel.Location = new System.Drawing.Point(170, 60);
			this.selectedDULabel.Name = "selectedDULabel";
			this.selectedDULabel.Size = new System.Drawing.Size(74, 13);
			this.selectedDULabel.TabIndex = 4;
			this.selectedDULabel.Text = "none selected";
			// 
			// duLab
			// 
			this.duLab.AutoSize = true;
			this.duLab.Location = new System.Drawing.Point(71, 60);
			this.duLab.Name = "duLab";
			this.duLab.Size = new System.Drawing.Size(82, 13);
			this.duLab.TabIndex = 3;
			this.duLab.Text = "Input Data Unit:";
			// 
			// SelectInDataPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.Controls.Add(this.mainBox);
			this.Name = "SelectInDataPanel";
			this.Size = new System.Drawing.Size(458, 153);
			this.mainBox.ResumeLayout(false);
			this.mainBox.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
