/*
 * Exposes a function-driven signal source to a GUI and settings system. FunctionSourceGui picks
 * its function from the library by a name that configuration can override, then creates a control
 * and a FunctionSourceSettings that points back at it. Each GetSettings call builds a fresh table
 * whose callbacks write straight into the source's Outputs, Function, Min, Max and Samples, and
 * appends the chosen function's own settings when it provides them.
 */
using System;
using Jaltavan.Core;
using Jaltavan.Maths;
using Jaltavan.Functions;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;

namespace Jaltavan.Plugins.FunctionSource
{

  public class FunctionSourceSettings : SettingProvider
  {
    /// <summary>
    /// Source that every setting callback in the table writes back into.
    /// </summary>
    private FunctionSourceGui target;
    private SettingTable settings;

    public FunctionSourceSettings(FunctionSourceGui target)
    {
      this.target = target;
    }

    public SettingTable GetSettings()
    {
      // A new table is built on each call, so its values reflect the source's current state and
      // replace the previously stored table.
      settings = new SettingTable();

      // Only the first output count is shown; editing it replaces Outputs with a one-element
      // array, so Outputs {3, 4} edited to 2 becomes {2}.
      settings["Layout", 2.0, "Outputs"] = 
        new SettingInt(
          target.Outputs[0],
          "Number of outputs.",
          delegate(string n, Setting<int> s) { target.Outputs = new int[] { s.Value }; }
          );

      settings["Function", 3.0, "Function"] =
        new SettingTypeLib<Function>(
          target.Function,
          SysLib.FunctionLib.ToArray(),
          "Activation function.",
          SysLib.FunctionLib,
          delegate(Function f) { target.Function = f; }
          ); 

      settings["Function", "Min"] = new SettingDouble(
        target.Min,
        "Minimum range value for function.",
        delegate(string n, Setting<double> s) { target.Min = s.Value; }
        ); 

      settings["Function", "Max"] = new SettingDouble(
        target.Max,
        "Maximum range value for function.",
        delegate(string n, Setting<double> s) { target.Max = s.Value; }
        ); 

      settings["Function", "Samples"] = new SettingInt(
        target.Samples,
        "Number of samples per epoch.",
        delegate(string n, Setting<int> s) { target.Samples = s.Value; }
        ); 

      // A function with its own settings has them merged into this table under a "Function
      // Settings" category with order 4.
      if (target.Function is SettingProvider) 
      {
        SettingTable st = (target.Function as SettingProvider).GetSettings();
        st.ForceCategory("Function Settings", 4);
        settings += st;
      }

      return settings; 
    }
  }

  public class FunctionSourceGui : FunctionSource, GuiPlug, SettingProvider, DescribedItem
  {
    /// <summary>
    /// Static, so the configured override read in any constructor becomes the default for every
    /// later instance.
    /// </summary>
    private static string defaultf = "Jaltavan.Plugins.Functions.SineGUI"; 

    private FunctionLayerControl gui;
    private FunctionSourceSettings settings;
    internal Matrix matrix;
    internal int buffer = 5;

    //---> System methods

    public FunctionSourceGui() : base()
    {
      defaultf = 
        ConfigManager.GetParam(
          "Jaltavan_FunctionSourceGui_DefaultFunction", 
          defaultf
        ); 

      // If the library has no function by that name, the constructor returns here, leaving min,
      // max, matrix, gui and settings unset.
      f = SysLib.FunctionLib.GetInstance(defaultf); 
      if (f == null) return; 

      min = f.DefaultMin; 
      max = f.DefaultMax; 

      matrix = new Matrix(0, 0); 

      gui = new FunctionLayerControl(this);
      settings = new FunctionSourceSettings(this); 
    }

    //---> FunctionSource methods

    public override Type GetBaseType()
    {
	    return typeof(FunctionSource);
    }
    
    //---> Public members

    public int Channels
    {
      get
      { 
        return chn;
      }
      set
      { 
        chn = value;
      }
    }

    public void RenderFunction(int samples)
    {
      // Renders one row of samples over the function's default range rather than the current Min
      // and Max.
      matrix = RenderFunction(1, samples, f.DefaultMin, f.DefaultMax);
    }

    //---> GuiPlug implementation

    public IControl Control
    {
      get
      {
        return gui;
      }
    }

    public string[] Category
    {
      get
      {
        return new string[] { "Signal Flow", "Basic" };
      }
    }
    
    public FeatureDynamics FeatureDynamics
    {
      get
      {
        return FeatureDynamics.Walkable | FeatureDynamics.Talkable;
      }
    }

    public string Description
    {
      get
      {
        return "The Function Source is a basic signal generator."; 
      }
    }

    public SettingTable GetSettings()
    {
      return settings.GetSettings();
    }
  }

}
