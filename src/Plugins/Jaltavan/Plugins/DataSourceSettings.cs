/*
 * Builds the property table that edits a DataSourceGui and applies each edit back to it.
 * GetSettings fills a SettingsTable with FusingPropertySetting rows: info rows, one Keep/Remove
 * row per data unit, one checkbox per incoming feature, and scale, normalize and forced-range
 * rows, each editable row wired to one of four handlers. The handlers read the changed row's label
 * and value from PropertyValueChangedEventArgs and call into the target. GetSettings also stores
 * the summary choice w and the common ScaleInfo and NormalizeInfo, which FeatureOperation compares
 * new values against, so it must run before those handlers fire.
 */
namespace Jaltavan.Plugins
{
    using System;
    using System.Windows.Forms;
    using Jaltavan.Core;
    using Jaltavan.GLib;
    using Jaltavan.GLib.Gui;
    using Jaltavan.Data;
    using Jaltavan.Maths;
    using Jaltavan.Plugins.Data;

    /// <summary>
    /// A settings class.
    /// </summary>
    public class DataSourceSettings : Jaltavan.Core.SettingsFormatted
    {
        /// <summary>
        /// The reference to the target, 
        /// </summary>
        private DataSourceGui target;
        /// <summary>
        /// The table last built by GetSettings; a new one is made on every call.
        /// </summary>
        private SettingsTable settings;
        private Detaile level;
        /// <summary>
        /// Scale/Normalize choice derived in GetSettings and replaced by FeatureOperation when the
        /// user picks a different one.
        /// </summary>
        private WhatII w;
        /// <summary>
        /// Common scale and normalize values read in GetSettings; the numeric branches of
        /// FeatureOperation skip an edit equal to them. Each is assigned only when some kept
        /// feature scales or normalizes.
        /// </summary>
        private ScaleInfo sinfo;
        private NormalizeInfo ninfo;

        private enum What : byte
        {
            Nothing=0,
            Scale=1,
            Normalize=2
        }
    
        /// <summary>
        /// Values shown in the Scale/Normalize row; LeaveAsIs is shown when the kept features mix
        /// actions.
        /// </summary>
        private enum WhatII : byte
        {
            Nothing=0,
            Scale=1,
            Normalize=2,
            LeaveAsIs=3
        }

        /// <summary>
        /// Value of each per-unit row; choosing Remove drops that unit in DataUpdate.
        /// </summary>
        private enum Looser : byte
        {
            Keep = 0,
            Remove = 1
        }
        

        /// <summary>
        /// Creates a new instance of DataSourceSettings. The reference
        /// to the target is stored in the private field target.
        /// </summary>
        /// <param name="target">The object to be controlled by these
        /// settings. Value cannot be null.</param>
        public DataSourceSettings(DataSourceGui target)
        {
            this.target = target;
        }

        public Detaile Level
        {
            get {return this.level;}
            set { this.level = value; }
        }

        /// <summary>
        /// Return the actual setting table comprising all property
        /// settings used to adjust this DataSourceGui.
        /// </summary>
        /// <returns>a table containing the properties</returns>
        public SettingsTable GetSettings()
        {           
            // Create the setting table. Each setting holds an object
            // to be passed to the control that is to render the setting,
            // a description and a category name used when sorting.
            EventHandler updt = new EventHandler(Update);
            // op serves the feature operations and scale rows, chok the feature checkboxes, dati
            // the data unit rows, and updt the Apply row.
            EventHandler op = new EventHandler(FeatureOperation);
            EventHandler chok = new EventHandler(FeatureToggle);
            EventHandler dati = new EventHandler(DataUpdate);
            
            // Rows are keyed by label, and the handlers later dispatch on the same label text.
            this.settings = new SettingsTable();
            settings["Atom"] = 
                new FusingPropertySetting(
                    this.target.Name, 
                    "Type of component", 
                    "General");
            
            // Only the first output count is shown.
            settings["Outputs"] = 
                new FusingPropertySetting(
                    this.target.Outputs[0], 
                    "Number of features in the the output signal", 
                    "Info");

            // Epoch lengths for the training and validation sets, built without a handler.
            settings["Training size"] = 
                new FusingPropertySetting(
                    this.target.GetEpochLength(SetType.Training), 
                    "Aggregated size**", 
                    "Info");
            settings["Validation size"] = 
                new FusingPropertySetting(
                    this.target.GetEpochLength(SetType.Validation), 
                    "Aggregated size**", 
                    "Info");
           
            // One Keep/Remove row per data unit, keyed by the unit's name and always starting at
            // Keep; units with the same name use the same key.
            for(int i=0; i<this.target.Count; i++)
            {
                settings[this.target[i].Name]= 
                    new FusingPropertySetting(
                        Looser.Keep, 
                        "Keep or remove this data.", 
                        "Data", 
                        dati,
                        true);
            }
                
            // When there are no incoming features (f null), the Count row, the feature checkboxes
            // and the whole scale/normalize block are left out; the Force rows, Mode and Deploy
            // Fixed are added in every case.
            FilterInfo f = this.target.IncommingFeatures;
            ColumnSelection s = this.target.RemovedFeatures;
            bool oke = (f!=null);

            // Clear and Invert start unchecked, and FeatureOperation acts on them only when they
            // are set to true.
            settings["Clear"] = new FusingPropertySetting(false, 
                "Unselect all features", "Feature Op", op, true);
            settings["Invert"] =  new FusingPropertySetting(
                false, 
                "Invert Feature selection", 
                "Feature Op", 
                op, 
                true);
            
            if(oke)
            {
                // Computed as the inverse of the removed selection intersected with the incoming
                // features.
                settings["Count"] =
                    new FusingPropertySetting(
                        s.GetInverse(false).IntersectionCount(f),
                        "Resulting feature count", 
                        "Info");
            }

            // Routed to Update, which calls target.Apply when this row changes.
            settings["Apply"] =  new FusingPropertySetting(
                false, 
                "Apply changes. If not applied, they will be, when the system is run",
                "Feature Op", 
                updt,
                true);

            if(oke)
            {
                // Each incoming feature gets a checkbox that is checked when the feature is not in
                // RemovedFeatures; FeatureToggle writes the negated value back.
                foreach (ColumnInfo info in f)
                {
                    settings[info.Name] = new FusingPropertySetting(
                        !s[info], 
                        "Indicates if this feature is to be used.", 
                        "Selected", 
                        chok, 
                        true);
                }
            }
            
            if(oke)
            {
                // These flags summarise the actions of the kept features. All Scale gives Scale
                // and all Normalize gives Normalize; Scale mixed with Normalize or Preserve, or
                // Normalize mixed with Preserve, gives LeaveAsIs; all Preserve gives Nothing. With
                // no kept features, onlyScale stays true and Scale is shown.
                bool isScale=false;
                bool onlyScale=true;
                bool isNorm=false;
                bool onlyNorm=true;

                foreach (ColumnInfo info in this.target.KeeptFeatures)
                {
                    switch(this.target.GetAction(info))
                    {
                        case DataSource.Action.Preserve:                            
                            onlyScale=onlyNorm=false;
                            break;
                        case DataSource.Action.Scale:
                            onlyNorm=false;
                            isScale=true;
                            break;
                        case DataSource.Action.Normalize:
                            onlyScale=false;
                            isNorm=true;
                            break;
                    }
                }
                w = 
                (onlyScale) ? WhatII.Scale :
                (onlyNorm) ? WhatII.Normalize : 
                (isScale || isNorm) ? WhatII.LeaveAsIs :
                WhatII.Nothing;
                

                // Edited through FeatureOperation, which applies the chosen action to every kept
                // feature only when the choice differs from w.
                settings["Scale/Normalize"] =  new FusingPropertySetting(
                    w, 
                    "Scale the output", 
                    "Scale / Normalize", 
                    op, 
                    true);

                // The Scale Min and Max rows appear only when at least one kept feature scales. A
                // NaN common value is shown as empty text, which FeatureOperation then receives as
                // a string.
                if(isScale)
                {
                    this.sinfo = this.target.GetComonScale();
                    if(double.IsNaN(this.sinfo.MinOut))
                    {
                        settings["Scale Min"] =  new FusingPropertySetting(
                            "", 
                            "Min out after scaling", 
                            "Scale / Normalize", 
                            op,
                            true);
                    }
                    else 
                    {
                        settings["Scale Min"] =  new FusingPropertySetting(
                            this.sinfo.MinOut, 
                            "Min out after scaling", 
                            "Scale / Normalize", 
                            op,
                            true);
                    }
                    if(double.IsNaN(this.sinfo.MaxOut))
                    {
                        settings["Scale Max"] = new FusingPropertySetting(
                            "", 
                            "Max out after scaling", 
                            "Scale / Normalize", 
                            op,
                            true);
                    }
                    else 
                    {
                        settings["Scale Max"] = new FusingPropertySetting(
                            this.sinfo.MaxOut, 
                            "Max out after scaling", 
                            "Scale / Normalize", 
                            op,
                            true);
                    }
                }
                
                // Norm X follows the same rule: a NaN common N is shown as empty text.
                if(isNorm)
                {
                    this.ninfo = this.target.GetComonNorm();
                    if(double.IsNaN(this.ninfo.N))
                    {
                        settings["Norm X"] = new FusingPropertySetting(
                            "", 
                            "Constant x in N(0,1/x) used to control distribution spread. Use 1 for N(0,1) or 2.5 to fit most of the distribution between [-1, 1]", 
                            "Scale / Normalize", op,
                            true);
                    }
                    else 
                    {
                        settings["Norm X"] = new FusingPropertySetting(
                            this.ninfo.N, 
                            "Constant x in N(0,1/x) used to control distribution spread. Use 1 for N(0,1) or 2.5 to fit most of the distribution between [-1, 1]", 
                            "Scale / Normalize", 
                            op,
                            true);
                    }                         
                 }
            
            }
            // The Force rows show the target's defaults and are added even without incoming
            // features; FeatureOperation casts an edited value to double before passing it to
            // ForceMin, ForceMax or ForceX.
            settings["Force Min"] = new FusingPropertySetting(
                this.target.DefaultMin, 
                "Scale the output", 
                "Scale / Normalize", 
                op, 
                true);
            settings["Force Max"] = new FusingPropertySetting(
                this.target.DefaultMax, 
                "Scale the output", 
                "Scale / Normalize", 
                op, 
                true);
            settings["Force X"] = new FusingPropertySetting(
                this.target.DefaultX, 
                "Control distribution spread. N(0,1/x)", 
                "Scale / Normalize", 
                op, 
                true);
           
            // Holds a ScNrFilterII.AdaptationMode, cast back when edited.
            settings["Mode"] = new FusingPropertySetting(
                this.target.ScNrAdaptation, 
                "How to respond to new data", 
                "Scale / Normalize", 
                op, 
                true);
            
            settings["Deploy Fixed"] = new FusingPropertySetting(
                this.target.DeployAsFixed, 
                "Deploy as Fixed", 
                "Scale / Normalize", 
                op, 
                true);
       
            return settings;
        }


        /// <summary>
        /// Acts only when a unit row is set to Remove. It removes the first unit whose name matches
        /// the row label and returns at once, so the loop never continues over the shortened list.
        /// Setting the row back to Keep does nothing.
        /// </summary>
        private void DataUpdate(object sender, EventArgs args)
        {
            PropertyValueChangedEventArgs pargs = (PropertyValueChangedEventArgs) args;
       
            if(Looser.Remove == (Looser)pargs.ChangedItem.Value)
            {
                for(int i = 0; i < target.Count; i++)
                {
                    if(target[i].Name == pargs.ChangedItem.Label)
                    {
                        this.target.Remove(target[i]);
                        return;
                    }
                }
            }
        }


        /// <summary>
        /// This happens when the feature operation is called.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="args">is propertychanged eventhandler</param>
        private void FeatureOperation(object sender, EventArgs args)
        {
            // The branch is chosen by the changed row's label; an unknown label does nothing.
            PropertyValueChangedEventArgs pargs = (PropertyValueChangedEventArgs) args;
            string label = pargs.ChangedItem.Label; 
            
            switch(label)
            {
                case "Invert":
                    // Invert(false) is called each time the box is set to true; unchecking has no
                    // effect.
                    if((bool)pargs.ChangedItem.Value)
                    {
                        this.target.RemovedFeatures.Invert(false);
                    }
                    break;
                
                case "Clear":
                    // Only a change to true acts: the removed selection is cleared and then
                    // inverted, in that order.
                    if((bool)pargs.ChangedItem.Value)
                    {
                        this.target.RemovedFeatures.Clear();
                        this.target.RemovedFeatures.Invert(false);
                    }
                    break;
                
                case "Scale/Normalize":
                    // LeaveAsIs has no case below, so choosing it leaves every feature's action
                    // unchanged. The comparison is against the last choice, kept in w.
                    WhatII temp = (WhatII) pargs.ChangedItem.Value;
                    
                    // we do not want to toggle if this is the same value
                    // as the last.
                    if(temp!=this.w)
                    {
                        this.w = temp;
                        // Nothing resets every kept feature to Preserve, while Scale and Normalize
                        // set all kept features alike and replace any mix.
                        switch(temp)
                        {
                            case WhatII.Nothing:
                                foreach (ColumnInfo info in this.target.KeeptFeatures)
                                {
                                    this.target.SetAction(
                                        info, 
                                        DataSource.Action.Preserve);
                                }
                                break;

                            case WhatII.Scale:
                                foreach (ColumnInfo info in this.target.KeeptFeatures)
                                {
                                    this.target.SetAction(
                                        info, 
                                        DataSource.Action.Scale);
                                }
                                break;

                            case WhatII.Normalize:
                                foreach (ColumnInfo info in this.target.KeeptFeatures)
                                {
                                    this.target.SetAction(
                                        info, 
                                        DataSource.Action.Normalize);
                                }
                                break;
                        }
                    }
                    break;
                
                case "Scale Min":
                    // Text means the box started empty because the common value was NaN.
                    // Text that is not a number changes nothing. This branch has no equality
                    // check, so every Scale feature is set.
                    if(pargs.ChangedItem.Value is String)
                    {
                        double d;
                        if (!double.TryParse((string)pargs.ChangedItem.Value, out d)) break;
                        foreach (ColumnInfo info in this.target.KeeptFeatures)
                        {
                            if(this.target.GetAction(info)==DataSource.Action.Scale)
                            {
                                this.target.GetScale(info).MinOut = d;
                            }
                        }
                    }
                    else 
                    {
                        // A numeric edit equal to the common MinOut read in GetSettings is
                        // ignored; otherwise every kept Scale feature gets the new minimum,
                        // including any that had a different value.
                        double finish = (double) pargs.ChangedItem.Value;
                        
                        if(finish==sinfo.MinOut) 
                        {
                            break;
                        }
                        foreach (ColumnInfo info in this.target.KeeptFeatures)
                        {
                            if(this.target.GetAction(info)==DataSource.Action.Scale)
                            {
                                this.target.GetScale(info).MinOut = finish;
                            }
                        }
                    }
                    break;
                
                // Mirrors Scale Min, but for MaxOut, compared against sinfo.MaxOut.
                case "Scale Max":
                    if(pargs.ChangedItem.Value is String)
                    {
                        double d;
                        if (!double.TryParse((string)pargs.ChangedItem.Value, out d)) break;
                        foreach (ColumnInfo info in this.target.KeeptFeatures)
                        {
                            if(this.target.GetAction(info)==DataSource.Action.Scale)
                            {
                                this.target.GetScale(info).MaxOut = d;
                            }
                        }
                    }
                    else 
                    {
                        double finish = (double) pargs.ChangedItem.Value;
                        
                        if(finish==sinfo.MaxOut) 
                        {
                            break;
                        }
                        foreach (ColumnInfo info in this.target.KeeptFeatures)
                        {
                            if(this.target.GetAction(info) == DataSource.Action.Scale)
                            {
                                this.target.GetScale(info).MaxOut = finish;
                            }
                        }
                    }
                    break;
                
                // The same pattern sets N on each kept Normalize feature, compared against
                // ninfo.N.
                case "Norm X":
                    if(pargs.ChangedItem.Value is String)
                    {
                        double d;
                        if (!double.TryParse((string)pargs.ChangedItem.Value, out d)) break;
                        foreach (ColumnInfo info in this.target.KeeptFeatures)
                        {
                            if(this.target.GetAction(info)==DataSource.Action.Normalize)
                            {
                                this.target.GetNormal(info).N = d;
                            }
                        }
                    }
                    else 
                    {
                        double finish = (double) pargs.ChangedItem.Value;
                        
                        if(finish == ninfo.N) 
                        {
                            break;
                        }
                        foreach (ColumnInfo info in this.target.KeeptFeatures)
                        {
                            if(this.target.GetAction(info) == DataSource.Action.Normalize)
                            {
                                this.target.GetNormal(info).N = finish;
                            }
                        }
                    }
                    break;
                
                // Forced values go straight to the target with no equality check.
                case "Force Min":    
                    this.target.ForceMin((double)pargs.ChangedItem.Value);
                    break;

                case "Force Max":
                    this.target.ForceMax((double)pargs.ChangedItem.Value);
                    break;

                case "Force X":
                    this.target.ForceX((double)pargs.ChangedItem.Value);
                    break;

                case "Mode":
                    this.target.ScNrAdaptation = 
                        (ScNrFilterII.AdaptationMode) 
                        pargs.ChangedItem.Value;
                    break;
                
                case "Deploy Fixed":
                    this.target.DeployAsFixed = (bool) pargs.ChangedItem.Value;
                    break;
            }
        }

        /// <summary>
        /// Finds the first incoming feature whose name equals the row label and marks it removed
        /// when unchecked and kept when checked, writing straight into RemovedFeatures.
        /// </summary>
        private void FeatureToggle(object sender, EventArgs args)
        {
            PropertyValueChangedEventArgs pargs = (PropertyValueChangedEventArgs) args;
            
            FilterInfo info = target.IncommingFeatures;
            foreach (ColumnInfo it in info)
            {
                if(it.Name == pargs.ChangedItem.Label)
                {
                    target.RemovedFeatures[it] = !((bool)pargs.ChangedItem.Value);
                    return;
                }
            }
        }

        /// <summary>
        /// Update the target given current changes.
        /// </summary>
        public void Update(object sender, EventArgs args)
        {
            // Only the Apply row does anything; Add Data is matched and ignored, and other labels
            // fall through.
            PropertyValueChangedEventArgs pargs = (PropertyValueChangedEventArgs) args;
            switch(pargs.ChangedItem.Label)
            {
                case "Apply":
                    this.target.Apply();
                    break;
                
                case "Add Data":
                    break;
            }
        }
    }
}
