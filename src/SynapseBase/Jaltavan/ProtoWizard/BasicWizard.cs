/*
 * Runs a modal wizard over a list of stages: a LoadDataStage is placed first and the given stages
 * follow, with one stage at a time using the form's content panel. The current stage gets the
 * form's button clicks, and BasicWizard listens for its exit events. A back exit steps to the
 * previous stage, a forward exit to the next, and leaving an EndStage closes the form and refits
 * the active work area. Each stage switches buttons on and off through ButtonModeChangedEvent.
 */
using Jaltavan.Core;
using Jaltavan.GLib;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Jaltavan.ProtoWizard
{
    public class BasicWizard
    {
        WizardForm wf = null;
        private List<WizardStage> stages = new List<WizardStage>();
        /// <summary>
        /// Index into stages of the stage whose handlers are tied; 0 is always the LoadDataStage.
        /// </summary>
        int currentstage = 0;
        Nexus nex;
        
        public void ShowDialog(Nexus nex, params WizardStage[] stages)
        {
            this.nex = nex;
            // The given stages are added before the LoadDataStage is inserted at index 0, so they
            // keep their order after it.
            this.stages.AddRange(stages);
            wf = new WizardForm();
            LoadDataStage lds = new LoadDataStage(nex);
            this.stages.Insert(0, lds);
            // Every EndStage among the given stages gets the structure of the active work area.
            foreach (WizardStage W in stages)
            {
                if (W is EndStage)
                {
                    (W as EndStage).Structure = nex.Synapse.ActiveWorkArea.Structure;
                }
            }
            lds.StageArea = wf.contentPanel;
            // Only the first stage is tied and entered here; later stages are tied as navigation
            // reaches them.
            this.TieEvent(lds);
            lds.EnterFront(null);
            wf.StartPosition = FormStartPosition.CenterParent;
            wf.ShowDialog(nex.Synapse);
        }
        
        private void TieEvent(WizardStage ws)
        {
            if (wf == null)
                return;
            wf.cancelButton.Click += new EventHandler(ws.HandleCancel);
            wf.nextButton.Click += new EventHandler(ws.HandleNext);
            wf.previousButton.Click += new EventHandler(ws.HandlePrevious);
            wf.finishButton.Click += new EventHandler(ws.HandleFinish);
            wf.helpButton.Click += new EventHandler(ws.HandleHelp);
            ws.ButtonModeChangedEvent += new SomeEventHandler<WizardStage, bool[]>(this.ws_ButtonModeChangedEvent);
            ws.StageBackExit += new SomeEventHandler<WizardStage, WizardStage>(this.ws_StageComplete);
            ws.StageFrontExit += new SomeEventHandler<WizardStage, WizardStage>(ws_StageFrontExit);
        }

        private void ws_StageFrontExit(WizardStage sender, WizardStage e)
        {
            // Back exit: the leaving stage is untied, and unless it is at index 0 the previous
            // stage gets the panel, its handlers and EnterBack.
            this.UnTieEvent(sender);
            if (currentstage > 0)
            {
                wf.contentPanel.Controls.Clear();
                currentstage--;
                this.stages[currentstage].StageArea = wf.contentPanel;
                TieEvent(stages[currentstage]);
                this.stages[currentstage].EnterBack(sender);
            }
        }

        private void ws_StageComplete(WizardStage sender, WizardStage e)
        {
            this.UnTieEvent(sender);
            // Leaving an EndStage closes the form, refreshes the input list and zooms the active
            // work area to fit in structure mode and then in instantiated mode, where it stays.
            if (stages[currentstage] is EndStage)
            {
                wf.contentPanel.Controls.Clear();
                wf.Close();
                this.nex.InputManager.RefreshList();
                this.nex.Synapse.SwitchMode(WorkModes.Structure);
                nex.ActiveWorkArea.ZoomToFit();
                this.nex.Synapse.SwitchMode(WorkModes.Instantiated);
                nex.ActiveWorkArea.ZoomToFit();
                return;
            }
            // Moving forward past the last index is not possible; at the last stage completing
            // only unties it.
            if (currentstage < stages.Count - 1)
            {
                wf.contentPanel.Controls.Clear();
                currentstage++;
                this.stages[currentstage].StageArea = wf.contentPanel;
                this.stages[currentstage].EnterFront(sender);
                TieEvent(stages[currentstage]);
            }
        }

        private void ws_ButtonModeChangedEvent(WizardStage sender, bool[] e)
        {
            // Flag order is cancel, previous, next, finish, help; fewer than five flags throw.
            if (e.Length < 5)
                throw new Exception("Not enough buttons");
            wf.cancelButton.Enabled = e[0];
            wf.nextButton.Enabled = e[2];
            wf.previousButton.Enabled = e[1];
            wf.finishButton.Enabled = e[3];
            wf.helpButton.Enabled = e[4];
        }

        private void UnTieEvent(WizardStage ws)
        {
            if (wf == null)
                return;
            // Removal works with new delegate instances because delegates compare equal by target
            // and method.
            wf.cancelButton.Click -= new EventHandler(ws.HandleCancel);
            wf.nextButton.Click -= new EventHandler(ws.HandleNext);
            wf.previousButton.Click -= new EventHandler(ws.HandlePrevious);
            wf.finishButton.Click -= new EventHandler(ws.HandleFinish);
            wf.helpButton.Click -= new EventHandler(ws.HandleHelp);
            ws.ButtonModeChangedEvent -= new SomeEventHandler<WizardStage, bool[]>(this.ws_ButtonModeChangedEvent);
            ws.StageBackExit -= new SomeEventHandler<WizardStage, WizardStage>(this.ws_StageComplete);
            ws.StageFrontExit -= new SomeEventHandler<WizardStage, WizardStage>(ws_StageFrontExit);
        }
    }
}
