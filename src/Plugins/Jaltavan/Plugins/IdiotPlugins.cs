/*
 * Plugs a naive Bayes classifier and its learning rule into the settings-driven GUI. IdiotGUI
 * extends IdiotBayes and builds one IdiotControl when it is constructed. It exposes that control,
 * a single "Filter" category, a description and layout settings whose delegates write edits back
 * to Features and Classes. IdiotRuleGUI extends IdiotRule and exposes its learning switches and
 * epoch limit in the same way. Both GetBaseType overrides return the wrapped base class rather
 * than the GUI subclass.
 */
using System;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;
using Jaltavan.Core;
using Jaltavan.GLib.Gui;
using Jaltavan.Learning;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;


namespace Jaltavan.Plugins{

    //######################################################################
    // IdiotControl
    //######################################################################

    public class IdiotControl:IControl
    {
        /// <summary>
        /// Image list loaded from the resource stream; GetMediumIcon reads index 0, so the list
        /// must hold at least one image.
        /// </summary>
        private ImageList medImg;
        /// <summary>
        /// Owns medImg, which was created with this container, so disposing it releases the image
        /// list too.
        /// </summary>
        private IContainer components;


        //--------------------------------------------------------------
        // Dispose
        //--------------------------------------------------------------
 

        protected override void Dispose(bool disposing)
        {
            // When disposing is false, the managed container is left alone and only the base class
            // cleans up.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

 
        //--------------------------------------------------------------
        // InitializeComponent
        //--------------------------------------------------------------
 
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(IdiotControl));
            this.medImg = new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            this.medImg.ImageStream =
                ( (System.Windows.Forms.ImageListStreamer)(resources.GetObject("medImg.ImageStream")));
            this.medImg.TransparentColor = System.Drawing.Color.Transparent;
            this.medImg.Images.SetKeyName(0, "idiot32.jpg");
            this.Name = "SVMKaControl";
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
        }

 
        //--------------------------------------------------------------
        // ctor
        //--------------------------------------------------------------

        public IdiotControl()
        {
            // Without a target, the control holds only the image list and gets no StandardControl
            // child.
            InitializeComponent();

        }

        //--------------------------------------------------------------
        // ctor(IdiotGUI)
        //--------------------------------------------------------------

        public IdiotControl(IdiotGUI target)
        {
            InitializeComponent();
            StandardControl h;

            // The child panel carries the long and short labels shown for this classifier.
            h=new StandardControl();
            h.Label="Naive Bayes Classifer";
            h.ShortLabel="Bayes";

            this.Controls.Add(h);
            // Fill docking makes the single child cover the whole client area of this control.
            h.Dock=DockStyle.Fill;
        }


        
        //--------------------------------------------------------------
        // GetMediumIcon
        //--------------------------------------------------------------

        public override Image GetMediumIcon()
        {
            // Returns the first image, whose key is set to "idiot32.jpg" in InitializeComponent;
            // an empty list would make this index fail.
            return medImg.Images[0];
        }
    }


    //######################################################################
    // IdiotRuleGUI
    //######################################################################

    class IdiotRuleGUI:IdiotRule, GUpdateRule, SettingProvider
    {
        public SettingTable GetSettings()
        {
            // Builds a new table on each call, so every entry starts from the rule's values at
            // that moment.
            SettingTable h=new SettingTable();
            // Each setting takes the current value plus a delegate that writes an edited value
            // straight back to this rule's property.
            h["Learning","LearningOn",10.0]=new SettingBool(LearningOn,
                                                        "Switches learning on/off",
                                                        delegate(bool a) { LearningOn=a; });
            h["Learning","AutoLimit",20.0]=new SettingBool(AutoLimit,
                                                        "Terminate learning after a number of epochs. As Baysian learning is completed in one iteration, this is recommended.",
                                                        delegate(bool a) { AutoLimit=a;  });
            // UpdateLimit is the epoch count at which learning stops, which presumably only
            // applies while AutoLimit is on.
            h["Learning","Limit",30.0]=new SettingInt(UpdateLimit,
                                                      "Update Limit. Learning terminates after this number of epochs.",
                                                      delegate(int a) { UpdateLimit=a; });
            return h;
        }

        public override Type GetBaseType()
        {
            // Reports IdiotRule rather than this GUI subclass.
            return typeof(IdiotRule);
        }
    }


    //######################################################################
    // IdiotGUI
    //######################################################################

    public class IdiotGUI:IdiotBayes, SettingProvider, GuiPlug, DescribedItem
    {
        IdiotControl gui;

 
        //--------------------------------------------------------------
        // ctor
        //--------------------------------------------------------------

        public IdiotGUI():base()
        {
            // The control is built once here, and Control returns this same instance on every
            // read.
            gui=new IdiotControl(this);
        }


        //------------------------------------------------------------
        // Control
        //------------------------------------------------------------
 
        public IControl Control
        {
            get {
                return gui;
            }
        }

 
        //------------------------------------------------------------
        // Category
        //------------------------------------------------------------

        public string[] Category
        {
            get{
                // A fresh one-element array is built on every read, so callers that change it
                // don't affect later reads.
                String[] h=new String[1];
                h[0]="Filter";
                return h;
            }
        }

 
        //--------------------------------------------------------------
        // GetBaseType
        //--------------------------------------------------------------

        public override Type GetBaseType()
        {
            return typeof(IdiotBayes);
        }

 
        //--------------------------------------------------------------
        // GetSettings
        //--------------------------------------------------------------

        public SettingTable GetSettings()
        {
            SettingTable h=new SettingTable();
            // Layout entries are indexed by group and name only, without the third value used by
            // the rule's settings.
            h["Layout","Inputs"]=new SettingInt(Features,
                                                       "Number of input features",
                                                       delegate(int a) { Features=a; });
            // Edits go through the delegate to Classes, the number of output classes.
            h["Layout","Outputs"]=new SettingInt(Classes,
                                                        "Number of output features (number of classes)",
                                                        delegate(int a) { Classes=a; });
            return h;
        }


        //--------------------------------------------------------------
        // Description
        //--------------------------------------------------------------

        public string Description
        {
            get {
                // Fixed text returned for DescribedItem.
                return "Naive Bayes classifier. A very primitve, but because of its simplocity popular classifer.";
            }
        }

    }
}
