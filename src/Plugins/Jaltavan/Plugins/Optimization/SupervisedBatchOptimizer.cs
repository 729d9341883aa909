/*
 * Base for batch optimizers bound to a structure. AttachTo runs the subclass's InitOptimizer,
 * which must set core, then routes its errors and the core's errors to the host, wraps the core
 * and the first fitness provider found in a helmsman, and subscribes to NaN-fitness and completion
 * events. Validate checks, in order, the host, its control system, the presence of a fitness
 * provider and the core. Terminate raises the core's completion, which the helmsman receives.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.ComponentModel;

using Jaltavan.Core;
using Jaltavan.GLib.Gui;
using Jaltavan.Learning;
using Jaltavan.Settings;

namespace Jaltavan.Plugins.Optimization
{
  public abstract class SupervisedBatchOptimizer<T> : Atom, BatchProcessor, UniqueItem, DescribedItem, Attachable<Structure>, IconProvider, CompatibleOne<OptimizationSetting>, NamedItem, SettingProvider, SettingsDischarger, Activatable<object>, Validatable 
  {
    public abstract void InitOptimizer();

    protected Structure host;
    
    public OptimaCore<T> Core { get { return core; } set { core = value; } }
    public Helmsman Helmsman {
      get { return hsm; }
      set { hsm = value;}
    }

    protected OptimaTree tree = null;
    protected BOGui<T> gui = null;
    protected ToolBarDelegator tbg = null;    
    protected Helmsman hsm;
    protected OptimaCore<T> core;
    public Control Control
    {
      // Built on first access with whatever helmsman is current; reading Control before AttachTo
      // (and without setting Helmsman) hands the GUI a null helmsman, and it is not rebuilt later.
      get { return gui != null ? gui : gui = new BOGui<T>(this, hsm); } 
    }

    public abstract Image GetSmallIcon();
    public abstract Image GetMediumIcon();
    public abstract Image GetLargeIcon();
    public abstract SettingTable GetSettings();

    protected SupervisedBatchOptimizer() { }

    #region DescribedItem 

    /// <summary>
    /// Generated per instance, so two optimizers of the same type still report different GUIDs.
    /// </summary>
    private Guid gid = Guid.NewGuid();
    public string GUID
    {
      get { return gid.ToString(); }
    }

    public virtual string Description
    {
      get { return "Supervised Optimizer"; }
    }
    #endregion

    #region Attachable<Structure> member

    public void AttachTo(Structure host)
    {
      // Must run first: the steps below subscribe to core's events and pass core to the helmsman,
      // so core has to be set by then.
      InitOptimizer();

      // Its errors and its core's go the way of the work area's other errors, through the
      // structure (the batch pane attaches a processor once).
      this.host = host;
      ErrorDetected += host.HandleErrorRouting;
      core.ErrorDetected += host.HandleErrorRouting;
      // Only the first fitness provider found is used; with none, the helmsman gets none and
      // Validate reports it.
      GPlugBox[] m = StructureProcessor.Search(host,typeof(FitnessProvider));
      hsm = new BasicOptimaHelmsman(core,host,m.Length == 0 ? null : ((m[0] as GPlugBox).Component as FitnessProvider));
      if (m.Length > 0 && (m[0] as GPlugBox).Component is AlertFitnessProvider)
      {
        ((m[0] as GPlugBox).Component as AlertFitnessProvider).FoundNanInFitness += new EmptyEventHandler(FitnessIsNan);
      }
      // The cast holds because hsm was just created as a BasicOptimaHelmsman.
      core.optimizationDone += new SomeEventHandler<bool, object>((hsm as BasicOptimaHelmsman).HandleOptimizationDone);

    }

    /// <summary>
    /// Halts the host's control system when the fitness provider reports NaN; the cast requires
    /// that system to be a Helmsman, and before attachment nothing happens.
    /// </summary>
    private void FitnessIsNan()
    {
      if (host != null)
        ((Helmsman)host.ControlSystem).Halt();
    }

    public void Detach()
    {
      
    }

    #endregion

    #region NamedItem members
    public virtual string Name
    {
      get { return "Suprevised Optimizer"; }
    }
    #endregion
    #region CompatibleOne<T>
    public virtual bool IsCompatible(OptimizationSetting candidate)
    {
      return true;
    }

    #endregion

    #region Validatable

    public virtual bool Validate()
    {
      if (host == null)
        return false;

      if (!host.ControlSystem.Validate())
        return false;

      // Searches the structure afresh rather than asking the helmsman, so the check reflects
      // providers present now.
      if (StructureProcessor.Search(host, typeof(FitnessProvider)).Length == 0)
      {
        OnErrorDetected("Optimizer", "There are no suitable fitness providing components on the Work Area" );
        return false;
      }

      return core.Validate();
    }

    #endregion



    #region Activatable
    public virtual void Activate(object activator)
    {
    }

    #endregion

    #region SettingProvider
    
    public  event SingleEventHandler<SettingProvider []> SettingsShot; 

    public void OnSettingsShot() 
    { 
      if (SettingsShot != null) 
      {
        // A throwing subscriber is swallowed here, and the remaining subscribers in the invocation
        // list are not called.
        try
        {
          SettingsShot(new SettingProvider[] { this });
        }
        catch(Exception)
        {
        }
      }
    }
    #endregion

    public void Terminate()
    {
      core.OnOptimizationDone();     
    }
  }
}
