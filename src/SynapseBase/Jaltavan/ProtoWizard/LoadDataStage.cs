/*
 * Runs a five-step data-loading sequence inside a wizard, using one integer panel index that the
 * entry methods set and the Next and Previous handlers move by one. After each change, DoPanel
 * puts the matching control into the shared stage area: a data-selection panel on steps 0 and 2,
 * and a feature picker on steps 1 and 3. Those controls receive this stage and work with the
 * selected-feature lists it exposes. Step 4 reconciles overlapping input and output features and
 * then calls OnStageBackExit. Button enablement is kept in WButtonState and announced through
 * OnButtonModeChangeEvent after each change.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Resources;
using System.Diagnostics;

using Jaltavan;
using Jaltavan.GLib;
using Jaltavan.Data;
using Jaltavan.Core;

using DevComponents.DotNetBar;

namespace Jaltavan.ProtoWizard
{
    /// <summary>
    /// Load data into the framework, implements DuWizardStage
    /// based WizardStage derived class.
    /// </summary>
    public class LoadDataStage : WizardStage, DuWizardStage
    {
        /// <summary>
        /// Data chosen for inputs and outputs; both are set from outside through the properties and
        /// cleared on cancel.
        /// </summary>
        private DataUnit inData;
        private DataUnit outData;

        /// <summary>
        /// Feature lists are filled with defaults only while empty, so earlier choices survive when
        /// a step is shown again.
        /// </summary>
        private List<string> selectedInputFeatures;
        private List<string> selectedOutputFeatures;

        /// <summary>
        /// Current step, meaningful from 0 to 4; any other value makes DoPanel show nothing.
        /// </summary>
        private Int32 panel;
        private SelectInDataPanel sid;
        private SelectFeatures sf;
        private Nexus nex;

        public LoadDataStage(Nexus nex)
        {
            // Previous starts off because the stage opens on its first step, and Finish stays off
            // because this stage never finishes.
            this.WButtonState[(int)WizBtns.Cancel]   = true;
            this.WButtonState[(int)WizBtns.Next]     = true;
            this.WButtonState[(int)WizBtns.Previous] = false;
            this.WButtonState[(int)WizBtns.Finish]   = false;
            this.WButtonState[(int)WizBtns.Help]     = true;

            this.nex = nex;

            selectedInputFeatures  = new List<string>();
            selectedOutputFeatures = new List<string>();
        }

        public DataUnit InData
        {
            get
            {
                return inData;
            }
            set
            {
                inData = value;
            }
        }

        public DataUnit OutData
        {
            get
            {
                return outData;
            }
            set
            {
                outData = value;
            }
        }

        public List<String> SelectedInputFeatures
        {
            get
            {
                return selectedInputFeatures;
            }
        }

        public List<String> SelectedOutputFeatures
        {
            get
            {
                return selectedOutputFeatures;
            }
        }

        public override void EnterFront(WizardStage anteWiz)
        {
            // Entering from the front always starts at the input data selection.
            panel = 0;
            DoPanel();
        }

        public override void EnterBack(WizardStage postWiz)
        {
            // Entering from behind resumes at the output feature picker, keeping both feature
            // lists.
            panel = 3;
            DoPanel();
        }

        public override void HandleCancel(object sender, EventArgs eh)
        {
            // Drops the data, the panels and the stage area, but leaves the feature lists as they
            // are.
            inData = null;
            outData = null;

            sf = null;
            sid = null;
            stageArea = null;
        }

        public override void HandlePrevious(object sender, EventArgs eh)
        {
            // Previous is turned off on step 0, so the button cannot take the index below zero.
            panel--;
            DoPanel();
        }

        public override void HandleNext(object sender, EventArgs eh)
        {
            panel++;
            DoPanel();
        }

        public override void HandleHelp(object sender, EventArgs eh)
        {
            // The help page is chosen by the current step number, so each step opens its own page.
            String url = "http://www.vendor.example/WebDoc/UsrGuide/Wizard/bw" + panel + ".html";
            Process.Start(url);
        }

        private void DoPanel()
        {
            #region Load window 1
            if (panel == 0)
            {
                // The boolean is true on step 0 and false on step 2, which tells the panel whether
                // it is choosing input or output data.
                sid = new SelectInDataPanel(this, nex.InputManager, true);
                stageArea.Controls.Clear();
                stageArea.Controls.Add(sid);
                sid.Dock = DockStyle.Fill;
                sid.Visible = true;
                WButtonState[(int)WizBtns.Previous] = false;
                OnButtonModeChangeEvent();
            }
            #endregion
            #region Load window 2
            if (panel == 1)
            {
                // By default, every name in InData.Info is selected as an input.
                if (selectedInputFeatures.Count == 0)
                {
                    foreach (string s in InData.Info.GetNames())
                    {
                        selectedInputFeatures.Add(s);
                    }
                }
                sf = new SelectFeatures(this, inData, true);
                stageArea.Controls.Clear();
                stageArea.Controls.Add(sf);
                sf.Dock = DockStyle.Fill;
                WButtonState[(int)WizBtns.Previous] = true;
                sf.Visible = true;
                OnButtonModeChangeEvent();
            }
            #endregion
            #region Load window 3
            if (panel == 2)
            {
                sid = new SelectInDataPanel(this, nex.InputManager, false);
                stageArea.Controls.Clear();
                stageArea.Controls.Add(sid);
                sid.Dock = DockStyle.Fill;
                sid.Visible = true;
                WButtonState[(int)WizBtns.Previous] = true;
                OnButtonModeChangeEvent();
            }
            #endregion
            #region Load window 4
            if (panel == 3)
            {
                // Defaults to all output names, except that when input and output are the same
                // DataUnit, names already chosen as inputs are skipped; for example, names a,b,c
                // with inputs a,b give outputs c.
                if (selectedOutputFeatures.Count == 0)
                {
                    foreach (string s in OutData.Info.GetNames())
                    {
                        // (Target = Input) is ambigious for the training and pointless.
                        if (inData != outData || !selectedInputFeatures.Contains(s))
                        {
                            selectedOutputFeatures.Add(s);
                        }
                    }
                }
                if (selectedOutputFeatures.Count == 0)
                {
                    // With no output left, Next is turned off so the user cannot go on without a
                    // target.
                    WButtonState[(int)WizBtns.Next] = false;
                }
                sf = new SelectFeatures(this, OutData, false);
                stageArea.Controls.Clear();
                stageArea.Controls.Add(sf);
                sf.Dock = DockStyle.Fill;
                WButtonState[(int)WizBtns.Previous] = true;
                sf.Visible = true;
                OnButtonModeChangeEvent();
            }
            #endregion
            #region Load window 5
            if (panel == 4)
            {
                // Counts how many output features are also selected as inputs.
                int count = 0;
                foreach (string s in selectedOutputFeatures)
                {
                    if (selectedInputFeatures.Contains(s))
                    {
                        count++;
                    }
                }

                // All the output features are the same as the input features,
                // ask to change.
                if (count == selectedOutputFeatures.Count)
                {
                    // The all-overlap case also holds when the output list is empty, since then
                    // count and Count are both zero.
                    DialogResult result = MessageBox.Show("All output features have already been selected as inputs.\n" +
                                                          "This is not recommended and will most likely result in pointless data.\n" +
                                                          "Are you sure you want to do this?", "Input output conflict",
                                                          MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                    // If not go back,
                    // else go forward
                    if (result == DialogResult.No)
                    {
                        // The index returns to step 3 without redrawing; the step-3 picker is
                        // still on screen because step 4 places no control.
                        panel--;
                        return;
                    }
                    // Some the output features are the same as the input features,
                    // ask to change.
                }
                else if (count > 0)
                {
                    DialogResult result = MessageBox.Show("Some output features are already used as inputs.\n" +
                                                          "This is not recommended in static systems.\n" +
                                                          "Do you wish to fix this by removing the redundant input features?", "Input output conflict",
                                                          MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    // Yes removes every overlapping name from the inputs; for example, inputs
                    // a,b,c with outputs c,d leave inputs a,b.
                    if (result == DialogResult.Yes)
                    {
                        foreach (string s in selectedOutputFeatures)
                        {
                            if (selectedInputFeatures.Contains(s))
                            {
                                selectedInputFeatures.Remove(s);
                            }
                        }
                    }
                }
                // Reached after a Yes in the full-overlap case and after either answer in the
                // partial case.
                OnStageBackExit();
            }
            #endregion
        }

        public override void HandleFinish(object sender, EventArgs eh)
        {
            // Do nothing, since the finish-button is turned off.
        }
    }
}
