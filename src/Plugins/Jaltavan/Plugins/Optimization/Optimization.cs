/*
 * Shared types for optimization plugins: a struct bundling an optimization table, a setting and a
 * translator, plus interfaces for a resettable progress display that tracks fitness per exemplar,
 * a stepper that advances through exemplars using a fitness provider, and a filter over settings.
 */
using Jaltavan.Core;
using Jaltavan.Learning;
using System.Windows.Forms;
using Jaltavan.Settings;

namespace Jaltavan.Plugins.Optimization
{
  public struct OptimRef
  {
    internal OptimizationTable origin;
    internal OptimizationSetting setting;
    internal Translator translator;
  }

  public interface CustomProgressUIHolder
  {
    CustomProgressUI CustomUI { get; }
  }

  public interface CustomProgressUI : DeSynced
  {
    void Reset();
    void SetExemplar(int exemplar);
    int Exemplars { get;set;}
    void SetFitness(double fitness,int exemplar);
  }
  
  public interface ExemplarStepper
  {
    void StepExemplar(Structure s,FitnessProvider fp);
    int CurrentExemplar { get;set;}
  }

  public interface PimpFilter
  {
    bool Inculde(OptimizationSetting setting);
    int PimpFilterCount {get;}
  }
}
