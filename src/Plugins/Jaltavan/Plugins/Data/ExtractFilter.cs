/*
 * Splits chosen columns off a data unit's signals. Depending on the mode, it copies them into a
 * child data unit, removes them from the parent, or does both. BuildOutgoingInfo sets up the
 * column selection from the stored index array and shapes the outgoing info; Apply then rewrites
 * the output buffer to match and feeds the child. The child is created on the first Apply outside
 * Remove mode and is tracked by its GUID, so after loading from XML it is looked up again in the
 * context's data units when attached or asked for dependencies.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using Jaltavan.Core;
using Jaltavan.Maths;
using Jaltavan.Data;

namespace Jaltavan.Plugins.Data
{
    /// <summary>
    /// Copy only feeds the child unit, Remove only drops the selected columns from this unit, and
    /// Split does both.
    /// </summary>
    public enum ExtractMode : byte { Copy, Split, Remove };

    public class ExtractFilter : CoreUnitFilter
    {
        #region fields

        private ExtractMode mode = ExtractMode.Remove;
        private bool umbilicalCord = true; // Used to store setting for child unit
        private DataUnit offspring = null;  // created when the Apply method is first called
        private string offspringID = null; // needed to make filter XML dependent
        private ColumnSelection selected = null;
        /// <summary>
        /// Selected column indices kept for saving; they seed the selection on the first
        /// BuildOutgoingInfo and are refreshed from it afterwards, so ToXml writes the current
        /// choice.
        /// </summary>
        protected int[] selectedIndexArray = new int[0];
        #endregion

        public ExtractFilter()
            : base()
        {
        }

        #region methods

        /// <summary>
        /// Cuts the link to the child and tags its name; with both references cleared, the next
        /// Apply outside Remove mode builds a fresh child.
        /// </summary>
        public void Orphan()
        {
            if (offspring != null) 
                offspring.Name = offspring.Name + "(Orph)";
            offspring = null;
            offspringID = null;
        }

        private void SelectionChangedListener( ColumnSelection s ) //called when selection is modified
        {
            OnFilterChanged();
        }

        #endregion

        #region properties

        public override IEnumerable<DataUnit> Dependencies
        {
            // Null while no child ID is known; otherwise the child is resolved by ID on first use,
            // which also points its sentinel format back at this filter's unit.
            get { return offspringID == null? null: new DataUnit[] { offspring ?? (offspring = FindOffspring(offspringID)) }; }
        }

        #endregion
        #region methods

        public override void Apply(DataUnit du)
        {
            Dirty = false;
            Signal[] buffer = du.OutputBuffer;
            int[] selected;
            if (mode != ExtractMode.Remove)
            {
                // The child's input is rebuilt only when it is first created, or while it is still
                // by reference and fed by a sentinel format; otherwise the child keeps its earlier
                // contents.
                if ((offspring == null) || ((NewByRef) && (offspring.InputFormat is SentinellFormat)))
                {
                    Signal[] ob = new Signal[buffer.Length]; // ob = output buffer
                    selected = this.selected.ToIndexArray(IncommingInfo); //slow but doesn't matter.
                    for (int i = 0; i < buffer.Length; i++)
                    {
                        if (buffer[i] != null)
                        {
                            // Null signals stay null in the child's buffer, so both buffers keep
                            // the same length and positions.
                            ob[i] = new NamedSignal(buffer[i].Data[false, selected], IncommingInfo.GetNames(selected));
                        }
                    }
                    if (offspring == null)
                    {
                        offspring = new DataUnit(new SentinellFormat(du));
                        offspringID = offspring.GUID;
                        offspring.ByRef = umbilicalCord;
                        offspring.Name = "X_" + du.Name;
                        // The new child is registered in the context, which lets FindOffspring
                        // find it by GUID later.
                        Context.DataUnits.Add(offspring);
                    }
                    offspring.InputBuffer = ob;
                    offspring.ReCalc(false);
                }
            }
            if (mode != ExtractMode.Copy)
            {
                // Keeps only the columns outside the selection, in place; in Split mode this runs
                // after the child has already copied the selected columns above.
                selected = this.selected.ToInvertedIndexArray(IncommingInfo);
                for (int i = 0; i < buffer.Length; i++)
                // note, OutputInfo is already appropriately updated for changes to column names and such. 
                {
                    if (buffer[i] != null)
                        buffer[i].Data = buffer[i].Data[false, selected];
                }
            }
        }

        // Frees up resources, removes event listeners. Filters can be used 
        // as watchdogs for data structures that may be released throughout an 
        // applications runtime. 
        public override void LockDown()
        {
            // After this, the next BuildOutgoingInfo creates a new selection from
            // selectedIndexArray.
            if (selected != null)
                selected.SelectionChanged -= SelectionChangedListener;
            selected = null;
        }
        #endregion
        #region properties

        public ExtractMode Mode
        {
            get { return mode; }
            set
            {
                mode = value;
            }
        }

        public bool NewByRef
        {
            // While a child exists, its own ByRef takes precedence and is copied back, so a change
            // made on the child shows here.
            get { return offspring == null ? umbilicalCord : (umbilicalCord = offspring.ByRef); }
            set
            {
                // Reading the getter first syncs the cached value with the child before comparing.
                if (NewByRef != value)
                {
                    umbilicalCord = value;
                    if (offspring != null) offspring.ByRef = umbilicalCord;
                }
            }
        }

        public ColumnSelection Selected
        {
            get { return selected; }
        }

        #endregion

        #region methods

        protected override FilterInfo BuildOutgoingInfo(FilterInfo incommingInfo)
        {
            FilterInfo fi = incommingInfo;
            if (selected == null)
            {
                // On the first call, the selection is built from the saved indices, and a listener
                // is attached so that edits to it raise OnFilterChanged.
                selected = new ColumnSelection(false, fi, selectedIndexArray, false);
                selected.SelectionChanged += SelectionChangedListener;
            }
            else
            {
                selectedIndexArray = selected.ToIndexArray(fi);
            }
            int count = selected.IntersectionCount(fi);
            if (mode != ExtractMode.Copy)
            {
                // The clone leaves the incoming info untouched; in Copy mode the incoming object
                // is returned as is.
                fi = fi.GClone();
                // Example: with 5 incoming columns and all 5 selected, count is 5, so the outgoing
                // info is cleared and a message is appended to Errors.
                if (fi.Count == count)
                {
                    SetError(Errors = Errors + "; You're about to remove all features.");
                    fi.Clear();
                }
                else
                {
                    selected.RemoveFrom(fi);
                }
            }
            return fi;
        }

        public override void AttachTo(DataUnit unit)
        {
            base.AttachTo(unit);
            // After loading from XML only the ID is known, so the child object is looked up here.
            if ((offspring == null) && (offspringID != null))
                offspring = FindOffspring(offspringID);
        }

        private DataUnit FindOffspring(string guid)
        {
            DataUnit du = Context.DataUnits[offspringID];
            if ((du != null) && (du.InputFormat is SentinellFormat))
            {
                ((SentinellFormat)du.InputFormat).Target = this.du;
            }
            return du;
        }

        public override void Detach()
        {
            base.Detach();
            // Makes the child no longer by reference; offspringID is kept, so a later AttachTo can
            // find it again.
            if (offspring != null) offspring.ByRef = false;
            offspring = null;
        }

        #endregion
        #region properties

        public override string Name
        {
            get { return "Extract"; }
        }

        public override Version RequiredVersion
        {
            get { return new Version(3, 0); }
        }

        #endregion
        #region methods

        public override XmlDocument ToXml()
        {
            XMLProducer xp = new XMLProducer(guid, typeof(ExtractFilter), true);
            xp.EncloseBaseXML(base.ToXml());
            xp.WriteElementString("Selected", Integer.Encode(selectedIndexArray, true));
            // An empty string stands for no child; FromXml maps it back to null.
            xp.WriteElementString("ChildUnit", offspringID == null? "" : offspringID);
            xp.WriteElementString("Mode", mode.ToString());
            return xp.Close();
        }

        public override void FromXml(XmlDocument xml)
        {
            // Each element below is read on its own; a missing or unreadable one raises a warning
            // and falls back to a default without stopping the rest.
            base.FromXml(XMLProducer.ExtractBaseXML(xml));
            XmlNode xn = XMLProducer.RootNode(xml, out guid);
            try
            {
                selectedIndexArray = Integer.Decode(xn.SelectSingleNode("Selected").InnerText);
            }
            catch
            {
                OnErrorDetected("Loading XML", "Could not properly extract \"Selected\", using default.", 
                    ErrorAlert.Warning, ErrorReportStyle.AcceptOnceDiscardLater);
                selectedIndexArray = new int[] { };
            }
            try
            {
                offspringID = xn.SelectSingleNode("ChildUnit").InnerText;
                if (offspringID == "") offspringID = null;
            }
            catch
            {
                OnErrorDetected("Loading XML", "Could not extract \"ChildUnit\".",
                    ErrorAlert.Warning, ErrorReportStyle.AcceptOnceDiscardLater);
                offspringID = null;
            }
            try
            {
                // The mode name is parsed ignoring case.
                mode = (ExtractMode)Enum.Parse(typeof(ExtractMode), xn.SelectSingleNode("Mode").InnerText, true);
            }
            catch
            {
                OnErrorDetected("Loading XML", "Could not extract \"Mode\", using default.", 
                    ErrorAlert.Warning, ErrorReportStyle.AcceptOnceDiscardLater);   
                mode = ExtractMode.Remove;
            }
        }

        #endregion
    }
}
