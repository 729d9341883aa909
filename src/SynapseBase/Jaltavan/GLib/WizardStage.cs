/*
 * Base for one step of a wizard: a stage owns a control area, a five-slot button array and three
 * events that a host subscribes to. Subclasses implement the five button handlers and the two
 * Enter methods. They set the array through SetAllButtons and then call OnButtonModeChangeEvent so
 * that the host sees the change. The two Exit raisers announce that the stage is being left
 * backward or forward.
 */
using System;
using System.Windows.Forms;

using Jaltavan.Core;
using Jaltavan.GLib.Gui;
using Jaltavan.Learning;

namespace Jaltavan.GLib
{
    public abstract class WizardStage : Atom, NamedItem
    {
        protected Control stageArea;
        /// <summary>
        /// Indexed 0 to 4 in the order noted on WButtonState; every slot is false until set.
        /// </summary>
        private bool[] buttonstate = new bool[5];

        public event SomeEventHandler<WizardStage, bool[]> ButtonModeChangedEvent;
        public event SomeEventHandler<WizardStage, WizardStage> StageBackExit;
        public event SomeEventHandler<WizardStage, WizardStage> StageFrontExit;

        public Control StageArea
        {
            get { return stageArea; }
            set { this.stageArea = value; }
        }

        public void OnStageBackExit()
        {
            if (StageBackExit != null)
            {
                try
                {
                    // The stage is passed as both sender and argument; any exception from a
                    // handler is caught and dropped, so raising never throws to the caller.
                    StageBackExit(this, this);
                }
                catch (Exception e) { }
            }
        }

        public void OnStageFrontExit()
        {
            if (StageFrontExit != null)
            {
                try
                {
                    StageFrontExit(this, this);
                }
                catch (Exception e) { }
            }
        }

        public void OnButtonModeChangeEvent()
        {
            if (ButtonModeChangedEvent != null)
            {
                try
                {
                    // Handlers get the live array, so later SetAllButtons calls change what they
                    // hold.
                    ButtonModeChangedEvent(this, buttonstate);
                }
                catch (Exception e) { }
            }
        }

        protected void SetAllButtons(bool cancel, bool previous, bool next, bool finish, bool help)
        {
            // Writes into whatever array WButtonState holds and raises no event; an array shorter
            // than five throws here.
            WButtonState[0] = cancel;
            WButtonState[1] = previous;
            WButtonState[2] = next;
            WButtonState[3] = finish;
            WButtonState[4] = help;
        }


        //Button states: Cancel, Previous, Next, Finish, Help
        public bool[] WButtonState
        {
            get { return buttonstate; }
            set { buttonstate = value; }
        }

        public abstract void HandleCancel(object sender, EventArgs eh);
        public abstract void HandlePrevious(object sender, EventArgs eh);
        public abstract void HandleNext(object sender, EventArgs eh);
        public abstract void HandleFinish(object sender, EventArgs eh);
        public abstract void HandleHelp(object sender, EventArgs eh);

        public abstract void EnterFront(WizardStage anteWiz);
        public abstract void EnterBack(WizardStage postWiz);

        public virtual string Name
        {
            get { return "Wizard Stage"; }
        }
    }
}
