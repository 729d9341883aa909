/*
 * Builds the settings table shown for one GPlugBox and applies edits back to it. GetSettings
 * collects a name entry, a type label, selectors for the forward update rule, the propagator and
 * the back update rule, and the sub-tables of each part that is itself a SettingProvider, then
 * adds two buttons. Each selector carries a delegate that assigns the chosen instance straight to
 * the box. Name edits and the buttons go through NameChange and DefaultSetter. DefaultSetter
 * stores or clears defaults in ConfigManager, keyed by the component's type name.
 */
using System;
using System.Collections.Generic;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;
using Jaltavan.Core;
using Jaltavan.Learning;
using System.Windows.Forms;


namespace Jaltavan.Core
{
    public class GPlugBoxSettings : SettingProvider
    {
        /// <summary>
        /// Category names shared by the selectors and by the merged rule sub-tables, so both land
        /// under the same heading.
        /// </summary>
        const string fLearnCat="Learning Forward";
        const string bLearnCat="Learning Backpass";
        /// <summary>
        /// The box every setting reads from and writes to; set once by the constructor.
        /// </summary>
        GPlugBox target;

        public GPlugBoxSettings(GPlugBox target) {
            this.target=target;
        }


        /// <summary>
        /// Handler for the Name entry. A value that structure.Accepts refuses, or that
        /// structure.Containes reports as already in use, is rejected with a message. Only when
        /// both checks pass is it written to target.Name.
        /// </summary>
        void NameChange(string name, Setting<string> setting) {
            string val=setting.Value;
            bool done=false;
            // done is assigned inside each condition, so it ends true exactly when one of the two
            // messages was shown. Because of the else-if, Containes is only asked about accepted
            // names.
            if(done= !(target.structure.Accepts(val))) {
                MessageBox.Show("\""+val+"\" is not a legitimate name.");
            }
            else if(done= target.structure.Containes(val)) {
                    MessageBox.Show("A name \""+val+"\" already exists."
                        +Environment.NewLine+"(Or one that differ only with non-deployable characters.)");
            }
            if(done) return;
        
            target.Name=val;
        }

        /// <summary>
        /// Handler for both User Defaults buttons. name is the table key of the clicked button and
        /// picks the branch; the second argument is not read.
        /// </summary>
        void DefaultSetter(string name, object whatever) 
        {
            switch(name) {
                case "Set as Default": {
                        // Config keys use the component's full type name with dots turned into
                        // hyphens: type A.B.Cell gives the key User_DefaultUpdate_A-B-Cell. The
                        // stored values are the full type names of the current rules and
                        // propagator.
                        string asmbName=target.Component.GetType().FullName.Replace('.','-');
                        ConfigManager.SetParam("User_DefaultUpdate_"+asmbName,target.ForwardUpdate.GetType().FullName);
                        ConfigManager.SetParam("User_DefaultPrpagator_"+asmbName,target.Propagator.GetType().FullName);
                        ConfigManager.SetParam("User_DefaultPrpagatorUpdate_"+asmbName,target.BackUpdate.GetType().FullName);
                        MessageBox.Show("New defaults set for "+target.DefaultName,
                            "Synapse - Defaults",MessageBoxButtons.OK,MessageBoxIcon.Asterisk);

                    }
                    break;
                case "Reset Defaults": {
                        // Anything but OK returns before any key is removed.
                        if(DialogResult.OK!=MessageBox.Show("You are about to clear the defaults for "+target.DefaultName+".",
                            "Synapse - Defaults",MessageBoxButtons.OKCancel,MessageBoxIcon.Question)) return;
                        string asmbName=target.Component.GetType().FullName.Replace('.','-');
                        ConfigManager.Remove("User_DefaultUpdate_"+asmbName);
                        ConfigManager.Remove("User_DefaultPrpagator_"+asmbName);
                        ConfigManager.Remove("User_DefaultPrpagatorUpdate_"+asmbName);
                    }
                    break;
                    
            }
        }

        /// <summary>
        /// Gets the settings.
        /// </summary>
        public SettingTable GetSettings() {
            // Entries only appear where they make sense: each rule or propagator selector is added
            // only when that part exists and more than one compatible choice is found.
            SettingTable table=new SettingTable();
            table[@"General",0.1, "Name"]=new SettingString(target.Name,
                "Name of component",new SomeEventHandler<string,Setting<string>>(NameChange));
            if(target.Component is NamedItem) {
                table[@"General",0.1,"Type"]=new SettingString((target.Component as NamedItem).Name,"Component type");
            }
            if(target.ForwardUpdate!=null) {
                GUpdateRule[] rules=GSysLib.GUpdateRuleLib.GetAllCompatibleByRef(target.Component,target.ControlSystem);
                // With one compatible rule or none there is nothing to choose, so no selector is
                // shown.
                if(rules.Length>1) {
                    table[fLearnCat,100,"Forward Rule",0.1]=new SettingTypeLib<GUpdateRule>(target.ForwardUpdate,rules,
                        "Forward update rule",GSysLib.GUpdateRuleLib,
                    delegate(GUpdateRule u) {target.ForwardUpdate=u;});
            }}

            // Propagator entries are only offered for components that are a SignalEmitter.
            if(target.Propagator!=null && target.Component is SignalEmitter) {
                GPropagator[] props=GSysLib.GPropagatorLib.GetAllCompatibleByRef(target.Component,target.ControlSystem);
                if(props.Length>1) {
                    table[bLearnCat,200,"Propagator",0.1]=new SettingTypeLib<GPropagator>(target.Propagator,props,
                        "Propagator for backflow",GSysLib.GPropagatorLib,
                        delegate(GPropagator u) {target.Propagator=u;});
                    // The back rule selector and the propagator's own settings sit inside the
                    // props.Length>1 branch, so they appear only when there is a propagator
                    // choice. Back rules are filtered by compatibility with the current propagator
                    // as an Atom.
                    if(target.BackUpdate!=null) {
                        GUpdateRule[] bRules=GSysLib.GUpdateRuleLib.GetAllCompatibleByRef(target.Propagator as Atom,target.ControlSystem);
                        table[bLearnCat,"Back Rule",0.1]=new SettingTypeLib<GUpdateRule>(target.BackUpdate,bRules,
                            "Back update rule",GSysLib.GUpdateRuleLib,
                            delegate(GUpdateRule u) {target.BackUpdate=u;});
                        
                    }
                    if(target.Propagator is SettingProvider)
                        table+=(target.Propagator as SettingProvider).GetSettings();
            } }
            // The component's settings are merged whether or not any learning selector was added.
            if(target.Component is SettingProvider) {
                SettingTable st=(target.Component as SettingProvider).GetSettings();
                table+=st;
            }
            if(target.ForwardUpdate is SettingProvider) {
                SettingTable st=(target.ForwardUpdate as SettingProvider).GetSettings();
                // The forward rule's own entries get ForceCategory and ScaleCategory with the
                // forward learning category before merging. The back rule's entries below get the
                // same treatment with the back category.
                st.ForceCategory(fLearnCat,4);
                st.ScaleCategory(fLearnCat,1,100);
                table+=st;
            }
            if(target.BackUpdate is SettingProvider) {
                SettingTable st=(target.BackUpdate as SettingProvider).GetSettings();
                st.ForceCategory(bLearnCat,200);
                st.ScaleCategory(bLearnCat,1,100);
                table+=st;
            }
            // Both buttons share DefaultSetter, which tells them apart by the key passed as its
            // name.
            table["User Defaults","Set as Default"]=new Setting<string>
                ("Set","Stores the current choice of propagator and updaterules for "+target.DefaultName+" as default.",
                    new SomeEventHandler<string,Setting<string>>(DefaultSetter),new Jaltavan.Settings.Controls.SetttingsButton());
            table["User Defaults","Reset Defaults"]=new Setting<string>
                ("Reset","Resets to the default choices for "+target.DefaultName+".",
                    new SomeEventHandler<string,Setting<string>>(DefaultSetter),new Jaltavan.Settings.Controls.SetttingsButton());

            return table;
        }

        #region auto-updates
        /// <summary>
        /// These handlers swap in the library's instance for the given rule's or propagator's type,
        /// not the passed object, and only when that type is compatible with the box. Any exception
        /// is swallowed, so the box stays as it was at the point of failure.
        /// </summary>
        void UpdateForwardRule(GUpdateRule r) {try{
            if(r.IsCompatible(target.Component,target.Structure.ControlSystem)) {
                target.ForwardUpdate=GSysLib.GUpdateRuleLib.GetInstance(r.GetType());
            }}catch{}
        }
        void UpdateBackRule(GUpdateRule r) {try{
            if(r.IsCompatible(target.Propagator as Atom,target.Structure.ControlSystem)) {
                target.BackUpdate=GSysLib.GUpdateRuleLib.GetInstance(r.GetType());
            }}catch{}
        }
        void UpdatePropagator(GPropagator p) {try{
            if(p.IsCompatible(target.Component,target.ControlSystem)) {
                target.Propagator=GSysLib.GPropagatorLib.GetInstance(p.GetType());
                // After a propagator change the current back rule is kept only if it still fits
                // the new propagator; otherwise GetCompatible picks one that does.
                if(!target.BackUpdate.IsCompatible(p as Atom,target.ControlSystem)) {
                    target.BackUpdate=GSysLib.GUpdateRuleLib.GetCompatible(p as Atom,target.ControlSystem);
                }
            }}catch{}
        }
        #endregion
    }
}
