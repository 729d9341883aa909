/*
 * Provides the Windows Forms panel and settings table for the SVMKA classifier plugin. The
 * SVMKAGUI constructor fills a static GSVMKernel library and passes it with KernelLibrary to
 * GSysLib.DownCastLibrary. It then sets the kernel to a KMODKernelGUI, adds each kernel's type to
 * TypeHolder.LoadedTypes and creates an SVMKaControl. GetSettings builds a SettingTable from the
 * current state, and each entry's callback writes a changed value back into the inherited
 * properties.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Jaltavan.GLib;
using Jaltavan.GLib.Gui;
using Jaltavan.Core;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;

namespace Jaltavan.Plugins.SVM
{
	public class SVMKaControl : IControl
	{
		public SVMKaControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The target argument is not read; the panel only holds a StandardControl that fills it
		/// and carries the SVM labels.
		/// </summary>
		public SVMKaControl(SVMKAGUI target)
		{
			InitializeComponent();

            StandardControl sc = new StandardControl();
            sc.Label = "Support Vector Machine";
            sc.ShortLabel = "SVM";
            this.Controls.Add(sc);
            sc.Dock = DockStyle.Fill;
		}

		public override Image GetMediumIcon()
		{
			return medImg.Images[0];
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SVMKaControl));
            this.medImg = new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // medImg
            // 
            this.medImg.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("medImg.ImageStream")));
            this.medImg.TransparentColor = System.Drawing.Color.Transparent;
            this.medImg.Images.SetKeyName(0, "svm32.jpg");
            // 
            // SVMKaControl
            // 
            this.Name = "SVMKaControl";
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ImageList medImg;
	}


	/*************************************************************/
	/******************  SVMKA GUI CLASS  ************************/
	/*************************************************************/
	public class SVMKAGUI : SVMKA, SettingProvider, GuiPlug
	{
		// To (de)serialize a class object, we obviously need to be able to keep track of a type.
		private static BasicLibrary<GSVMKernel> GKernelLib;
				
		/// <summary>
		/// Created once in the constructor and handed out unchanged by Control.
		/// </summary>
		private IControl gui;
		
		/// <summary>
		/// GKernelLib is static, so each new instance replaces the library shared by all instances.
		/// </summary>
		public SVMKAGUI() : base()
		{
			// Create a shadow type library for GSVMKernel
			GKernelLib = new BasicLibrary<GSVMKernel>(TypeHolder.GetTypes(typeof(GSVMKernel)));
			GSysLib.DownCastLibrary<GSVMKernel, SVMKernel>(GKernelLib, KernelLibrary);
			
			//Setting the kernel to the specific GSVMKernel type.
			base.Kernel = new KMODKernelGUI();

			// Include these GSVMKernels into the typesystem
			foreach (GSVMKernel k in GKernelLib) {
				// The Contains check adds each kernel type to LoadedTypes only once, even when
				// several instances are built.
				if (!TypeHolder.LoadedTypes.Contains(k.GetType())) 
					TypeHolder.LoadedTypes.Add(k.GetType());
			}		
			// finally, create the gui
			gui = new SVMKaControl(this);
		}
		
		public IControl Control {
			get { return gui; }
		}
		
		public string[] Category {
			get { return new string[] {"Filter", }; }
		}
		
		/// <summary>
		/// Reports SVMKA rather than this GUI subclass.
		/// </summary>
		public override Type GetBaseType() { return typeof(SVMKA);}
		
		public SettingTable GetSettings()
		{
			SettingTable ret = new SettingTable();
			
			// Outputs is stored as Inputs[1], so each callback builds a new two-element array that
			// keeps the other entry; Inputs needs at least two entries here.
			ret["Layout", "Inputs"] = new SettingInt(Inputs[0], "Number of input features.", delegate(int num)
			{Inputs = new int[] {num, Inputs[1]};
			});
			
			ret["Layout", "Outputs"] = new SettingInt(Inputs[1], "Number of output features, must be 1 or 2.", delegate(int num)
			{Inputs = new int[] {Inputs[0], num};
			});

			
			ret["Kernel", "Kernel", 1] = new SettingTypeLib<SVMKernel>
				(Kernel, KernelLibrary.ToArray(), "Kernel function to be used for the SVM",
				 KernelLibrary, delegate(SVMKernel k)
				 { Kernel = k; });
			
			ret["SupportVector", "Limit"] = new SettingBool(LimitSV, "Limit the number of support vectors. Strongly recommended for larger data sets", delegate(bool l)
			{LimitSV = l;
		    });

			
			// MaxSV is listed only if LimitSV is true when GetSettings runs, so switching Limit on
			// does not add it to a table already built.
			if (LimitSV) {
				ret["SupportVector", "MaxSV"] = new SettingInt(SupportVectorLimit, "Maximum number of support vectors to be used", delegate(int m)
				{SupportVectorLimit = m;
				});
			}
			
			
			// The current kernel's own settings are added only when it is a SettingProvider, after
			// ForceCategory and ScaleCategory run with the Kernel category.
			if (Kernel is SettingProvider) {
				SettingTable kernelSettings = (Kernel as SettingProvider).GetSettings();
				kernelSettings.ForceCategory("Kernel",2);
				kernelSettings.ScaleCategory("Kernel", 10, 20);
				ret += kernelSettings;
			}
			
			return ret;
		
		}
			
		public string Description {
			get {  return 
"The Kernel Adatron Support Vector Machine is a binary classifier.\n"+
"It can be used to solve difficult classification tasks."; }
		}
	}
}
