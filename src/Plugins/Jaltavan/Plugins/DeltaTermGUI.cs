/*
 * Extends DeltaTerminator with plotting state, settings, XML persistence and a lazily built
 * control. Each SetSignal call names the error signal and forwards the signal to the buffer of the
 * current set, plus an optional extra buffer. It also adds the summed error into plotErr with its
 * row count. EpochTerminated turns that sum into a Bucket in ErrorQ, filling the empty half of the
 * last bucket when it can so a train and a validation epoch share one bucket, trims the queue to
 * PlotWindowLength and marks the data dirty. The control reads ErrorQ through Buffer and listens
 * to the internal change events.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Maths;
using Jaltavan.Learning;
using Jaltavan.Settings;
using Jaltavan.Data;
using static Jaltavan.Core.SysLib;

namespace Jaltavan.Plugins
{
  /// <summary>
  /// The Delta Terminator is a differential comparitor.
  /// It is used to terminate a fully trained forward signal pass in a supervised system.
  /// </summary>
	public class DeltaTermGUI : DeltaTerminator, SettingProvider, GuiPlug, RequireEpochInfo, InputBufferContaier, AlertFitnessProvider
	{
    #region Constructor
    public DeltaTermGUI()
    {
      // Configured values replace the defaults; this setter runs before ErrorQ exists, which is
      // why the setter tests ErrorQ for null. The static defaultm is overwritten with the
      // configured name, so later instances start from it.
      PlotWindowLength = ConfigManager.GetParam("Jaltavan_DeltaTerminator_DefaultPlotWindowLength", plotWindowLength);
      defaultm = ConfigManager.GetParam("Jaltavan_DeltaTerminator_DefaultMatric", defaultm);

      Metric = ErrorMetricLib.GetInstance(defaultm);
			
      dispType = DiplayType.Error_vs_Epoch;
      dispType = (DiplayType) ConfigManager.GetParam("SynapseComponent_DeltaTerminatorDisplayType", (Enum) dispType);
			
      // Only the initial capacity: with the default window of 1000 it is 700, and the queue can
      // still grow past it.
      ErrorQ = new Queue<Bucket>(Math.Min(700, plotWindowLength));
			
      // Two fixed buffers, one per set type, each set to BufferLength 1 with EveryXsample; their
      // SelectedSet and SetType are not changed anywhere else in this class.
      trainBuffer = new BufferModule();
      trainBuffer.Inputs = Inputs;
      trainBuffer.SelectedSet = Jaltavan.Data.SetType.Train;
		  trainBuffer.SetType = Jaltavan.Data.SetType.Train;
	  	trainBuffer.BufferMode = BufferingReceiver.BufferStyle.EveryXsample;
		  trainBuffer.BufferLength = 1;

	  	validBuffer = new BufferModule();
		  validBuffer.Inputs = Inputs;
		  validBuffer.SelectedSet = Jaltavan.Data.SetType.Validation;
		  validBuffer.SetType = Jaltavan.Data.SetType.Validation;
		  validBuffer.BufferMode = BufferingReceiver.BufferStyle.EveryXsample;
		  validBuffer.BufferLength = 1;
    }
    private static string defaultm = "Jaltavan.Plugins.ErrorMetrics.L2Metric";
    #endregion

    #region Setting/Interface
    public event EmptyEventHandler FoundNanInFitness;
    internal  event SingleEventHandler<DiplayType> DisplayChanged;
    internal  event SingleEventHandler<int> FloodLimitChanged;
    internal  event SingleEventHandler<string> FeatureChanged;
		#region Fields
    private DeltaControl control;
    /// <summary>
    /// True when the next SetSignal must start a new sum instead of adding to plotErr; set again at
    /// the end of each epoch.
    /// </summary>
    private bool virgin = true;
    private int plotWindowLength = 1000;
    /// <summary>
    /// Summed error of the current epoch, with rowCount holding how many rows went into it and epc
    /// numbering the buckets.
    /// </summary>
    private Matrix plotErr;
    private int rowCount = 0;
    private int epc = 0;
    private string tVsYfeature = "";
    private int floodLimit = 500;
    #endregion

    #region InputBufferContainer related
    BufferingReceiver bufferModule;
    BufferingReceiver trainBuffer;
    BufferingReceiver validBuffer;
    #endregion
    private Queue<Bucket> ErrorQ;
    private DiplayType dispType;
    private bool sumFeat;
    /// <summary>
    /// True when only the first signal carries column names; OTPortMap then reverses the
    /// output/target order.
    /// </summary>
    internal bool swaped = false;
    private bool dirty;
    private string[] names;
    private string[] bufferedNames = { "Feature 0" };
    private SetType set;
    /// <summary>
    /// The bucket added most recently, whose empty half the next epoch of the other set fills.
    /// </summary>
    private Bucket lastShiped;
    #endregion
    protected void OnDisplayChanged()
    {
      // Exceptions thrown by handlers are swallowed, so a failing listener cannot break the
      // caller.
      if (DisplayChanged != null)
        try { DisplayChanged(dispType); }
        catch { }
    }
    protected void OnFloodLimitChanged()
    {
      if (FloodLimitChanged != null)
        try { FloodLimitChanged(floodLimit); }
        catch { }
    }
    protected void OnFeatureChanged()
    {
      if (FeatureChanged != null)
        try { FeatureChanged(tVsYfeature); }
        catch { }
    }
    protected void OnFoundNanInFitness()
    {
      if (FoundNanInFitness != null)
        try { FoundNanInFitness(); }
        catch { }
    }

    public DiplayType Disply
    {
      get { return dispType; }
      set 
      {
        // A confusion matrix needs at least two channels; with fewer the request is ignored
        // without notice.
        if( value == DiplayType.Confusion_Matrix &&
            channels<2 )
          return;
        dispType = value;
        OnDisplayChanged();
      }
    }

    public bool SumErrorOverFeatures
    {
      get { return sumFeat; }
      set { sumFeat = value; }
    }

    /// <summary>
    /// Gets/sets the limit of how long data the sum plot will
    /// consider.
    /// </summary>
    public int PlotWindowLength
    {
      get { return plotWindowLength; }
      set 
      { 
        // Zero, negative and unchanged values are ignored. Shrinking drops the oldest buckets at
        // once: going from 1000 to 200 with 500 queued leaves the newest 200.
        if( plotWindowLength != value && value > 0 )
        {
          plotWindowLength = value;
          while( ErrorQ != null && ErrorQ.Count > plotWindowLength )
            ErrorQ.Dequeue();
          dirty = true;
        }
      }
    }

    /// <summary>
    /// Index order of output and target ports: {0,1} normally, {1,0} after a swap.
    /// </summary>
    internal int[] OTPortMap
    { get { return swaped ? new int[]{1,0} : new int[]{0,1}; } }

    /// <summary>
    /// The name of a feature to compare target to output. Et t.ex. FD004
    /// </summary>
    public string TvsYfeature
    {
      get { return tVsYfeature; }
      set 
      {
        if( value == tVsYfeature )  return;
        // Only names seen in the current signal are accepted. If no signal has set names yet, the
        // value is kept as given.
        if( names != null && Array.IndexOf(names, value) < 0 ) return;
        tVsYfeature=value;
        OnFeatureChanged();
      }
    }

    /// <summary>
    /// The maximal number of datapoints in a plot.
    /// </summary>
    public int FloodLimit
    {
      get { return floodLimit; }
      set 
      {
        // Values below 100 throw; 100 itself is accepted.
        if( value<100 )
          throw new ArgumentOutOfRangeException("limit must be > 100, not " + value);
        floodLimit=value;
        OnFloodLimitChanged();
      }
    }

    /// <summary>
    /// Shared empty matrix put in place of a missing bucket half and assigned to plotErr on Reset;
    /// Bucket counts a matrix with null data as holding no samples.
    /// </summary>
    static readonly Matrix noll = new Matrix();

    public void SwapOutputTargetPorts()
    {
      swaped=!swaped;
    }

    internal Bucket[] Buffer
    {
      // Reading returns a copy of the queue and clears dirty, so each batch of new buckets is
      // reported once.
      get { dirty=false; return ErrorQ.ToArray(); }
    }

    public bool Dirty
    {
      get { return dirty; }
      set { dirty=value; }
    }

    internal string[] Names
    { get { return bufferedNames; } }

    /// <summary>
    /// A count below 1 is reported as a critical error and leaves the channels unchanged. Otherwise
    /// the default feature names, every buffer's input width and the confusion matrix choice follow
    /// the new count. A confusion matrix display falls back to Error_vs_Epoch when fewer than two
    /// channels remain.
    /// </summary>
    protected override void setChannels( int n )
    {
      if( n==channels )  return;
      if( n<1 )
      {
        OnErrorDetected(this.IDTag, "Inputs must be greater than 0",
          ErrorAlert.Critical, ErrorReportStyle.ShowToUser);
        return;
      }      
      base.setChannels(n);
      bufferedNames = new string[n];
      for( int i=0; i<n; i++ )
        bufferedNames[i] = "Feature " + i;
      trainBuffer.Inputs = Inputs;
      validBuffer.Inputs = Inputs;
      if( bufferModule != null )
        bufferModule.Inputs = Inputs;
      if( control != null )
          control.ShowDispTypeChoice(DiplayType.Confusion_Matrix, n>1);
      if( n<2 && Disply==DiplayType.Confusion_Matrix )
        Disply = DiplayType.Error_vs_Epoch;
    }

    /// <summary>
    /// Expects two signals. Names come from the first signal when only it is named, otherwise from
    /// the second if named. The error is wrapped with those names, or with the buffered names when
    /// their count matches its columns, and is otherwise left as the base class set it.
    /// </summary>
    public override void SetSignal( params Signal[] signal )
    {
      base.SetSignal(signal);
      swaped = signal[0] is NamedSignal &&
               !(signal[1] is NamedSignal);
      if( swaped && signal[0] is NamedSignal )
        names = ((NamedSignal)signal[0]).ColumnDescriptors;
      else
        if( signal[1] is NamedSignal )
          names = ((NamedSignal)signal[1]).ColumnDescriptors;
        else names = null;
      if( names!=null )
        this.error = new NamedSignal(error.Data, names);
      else if( bufferedNames.Length == error.Columns )
        this.error = new NamedSignal(error.Data, bufferedNames);
      if( bufferModule != null )
        bufferModule.SetSignal(signal);
      // Routing follows the set last given to SetType, so SetType must be set before a validation
      // pass starts.
      if( set == SetType.Train )
        trainBuffer.SetSignal(signal);
      else
        validBuffer.SetSignal(signal);

      // The summed error becomes plotErr on the first call after an epoch end and is added into it
      // on later calls, with the rows counted alongside.
      Matrix m = Matrix.Sum(true,error.Data);
      if( virgin )
        { plotErr = m; rowCount = error.Data.Rows; virgin = false; }
      else
        { plotErr.Plus(m); rowCount += error.Data.Rows; }
       
      // A NaN or infinity in this call's sum raises FoundNanInFitness directly, with handler
      // exceptions swallowed.
      if( (m.HasNan() || m.HasInfinity()) && FoundNanInFitness != null )
          try { FoundNanInFitness(); } catch {}
    }

    /// <summary>
    /// Clears all accumulated state: the running sum, the epoch counter, the queued buckets and
    /// every buffer.
    /// </summary>
    public override void Reset()
    {
      base.Reset();
      virgin = true;
      rowCount = epc = 0;
      ErrorQ.Clear();
      plotErr = noll;
      lastShiped = null;
      trainBuffer.Reset();
      validBuffer.Reset();
      if( bufferModule != null )
        bufferModule.Reset();
    }

    public override Type GetBaseType() { return typeof(DeltaTerminator); }

    public IControl	Control
    {
      get {
        // Built on first access and kept; FromXml drops it so the next access builds one from the
        // loaded values.
        if( control==null )
          return control = new DeltaControl(this);
        return control;          
      }
    }

    public string[] Category
    { get { return  new string[] {"Signal Flow", "Basic"} ; } }

    public override XmlDocument ToXml()
    {
      XMLProducer xml = new XMLProducer(guid, typeof(DeltaTermGUI));
      xml.EncloseBaseXML(base.ToXml());
      xml.WriteElementString("SumErrorOverFeatures", XmlConvert.ToString( sumFeat ) );
      xml.WriteElementString("BufferSize", XmlConvert.ToString(plotWindowLength));
      xml.WriteElementString("DisplayType", dispType.ToString());
      xml.WriteElementString("TvsYFeature", tVsYfeature);
      xml.WriteElementString("FloodLimit", floodLimit.ToString());
      return xml.Close();
    }

    /// <summary>
    /// Each element loads in its own try block, so a missing or malformed element is reported and
    /// keeps its current value while the rest still load. PlotWindowLength, TvsYfeature and
    /// FloodLimit go through their setters and checks. sumFeat and dispType are written directly,
    /// so no DisplayChanged event fires and the channel check is skipped.
    /// </summary>
    public override void FromXml(XmlDocument xml)
    {
      try
      {
        base.FromXml(XMLProducer.ExtractBaseXML(xml));
      }
      catch
      {
        this.OnErrorDetected("XML Error", "Can't load base class XML. Sorry.",
          ErrorAlert.Critical, ErrorReportStyle.PopUpBox);
      }
      XmlNode node = XMLProducer.RootNode(xml);
      try
      {
        sumFeat = XmlConvert.ToBoolean( node.SelectSingleNode("SumErrorOverFeatures").InnerText );
      }
      catch
      {
        this.OnErrorDetected("XML Error", "Can't load SumErrorOverFeatures. Using: " + sumFeat,
          ErrorAlert.Critical, ErrorReportStyle.PopUpBox);
      }
      try
      {
        PlotWindowLength = XmlConvert.ToInt32(node.SelectSingleNode("BufferSize").InnerText);
      }
      catch
      {
        this.OnErrorDetected("XML Error", "Can't load BufferSize. Using: " + plotWindowLength,
          ErrorAlert.Critical, ErrorReportStyle.PopUpBox);
      }      
      try
      { dispType = XMLProducer.ParseEnum<DiplayType>
          (node.SelectSingleNode("DisplayType").InnerText);
      }
      catch
      {
        this.OnErrorDetected("XML Error", "Can't get displaytype",
          ErrorAlert.Critical, ErrorReportStyle.PopUpBox);
      }
      try
      {
        TvsYfeature = node.SelectSingleNode("TvsYFeature").InnerText;
      }
      catch
      {
        this.OnErrorDetected("XML Error", "Can't load TvsYFeature. Using: "+tVsYfeature,
          ErrorAlert.Critical, ErrorReportStyle.PopUpBox);
      }
      try
      {
        FloodLimit = int.Parse( node.SelectSingleNode("FloodLimit").InnerText );
      }
      catch
      {
        this.OnErrorDetected("XML Error", "Can't load FloodLimit. Using: "+floodLimit,
          ErrorAlert.Critical, ErrorReportStyle.PopUpBox);
      }
      control = null;
    }
    
    #region InputBufferingContainer related
		public Signal[] GetBufferedInputs()
		{
		  // Returns null while input buffering is disabled; otherwise each buffered matrix becomes
		  // one Signal.
		  if( bufferModule == null ) return null;
			Matrix[] ms = bufferModule.GetBuffer();
		  Signal[] ss = new Signal[ms.Length];
			for( int i=0; i<ss.Length; i++ )
        ss[i] = new Signal(ms[i]);
      return ss;
		}

    public Signal[] Flush()
    {
      Signal[] s = GetBufferedInputs();
      Clear();
      return s;
    }

    public void Clear()
		{
		}

		public bool InputBufferingEnabled
		{
			get { return !(bufferModule == null); }
			set
			{
        // Disabling discards the extra buffer and its contents. Enabling keeps an existing one and
        // creates one only when none exists, using the current set and input width.
        if(!value)
          bufferModule = null;
        else
				{
          if( bufferModule == null )
          {   
            bufferModule = new BufferModule();
            bufferModule.Inputs = Inputs;
            bufferModule.SelectedSet = set;
            bufferModule.BufferMode = BufferingReceiver.BufferStyle.EveryXsample;
            bufferModule.BufferLength = 1;
          }
				}
			}
		}

		public int PortCount
		{
			get { return 2; }
		}

    public override int EpochLength
    {
      set
      {
        // Epoch, window and sample settings go to the buffer of the current set, and to the extra
        // buffer when enabled.
        if(set == SetType.Train)
          trainBuffer.EpochLength = value;
        else
          validBuffer.EpochLength = value;
        if( bufferModule != null )
          bufferModule.EpochLength = value;
      }
    }

    public override int WindowLength
    {
      set 
      {
        if(set == SetType.Train)
          trainBuffer.WindowLength = value;
        else
          validBuffer.WindowLength = value;
        if( bufferModule != null )
          bufferModule.WindowLength = value;
      }
    }

    public override int SampleNumber
    {
      set 
      {
        if(set == SetType.Train)
          trainBuffer.SampleNumber = value;
        else
          validBuffer.SampleNumber = value;
        if( bufferModule != null )
          bufferModule.SampleNumber = value;
      }
    }

    public override SetType SetType
    {
      set 
      { 
        // Only the field and the extra buffer follow the new set; the train and validation buffers
        // keep their fixed sets.
        set = value;
        if( bufferModule != null )
        {
          bufferModule.SelectedSet = set;
          bufferModule.SetType = set;
        }
      }
    }

    public override void EpochTerminated()
    {
      // Without names from a signal, names default to Feature 0, Feature 1 and so on, one per
      // column of the summed error.
      if( names == null )
      {
        names = new string[plotErr.Columns];
        for( int i=0; i<names.Length; i++ )
          names[i] = "Feature " + i;
      }
      bufferedNames = names;
      if( set == SetType.Train )
        trainBuffer.EpochTerminated();
      else
        validBuffer.EpochTerminated();
      if( bufferModule != null )
        bufferModule.EpochTerminated();
      // An epoch with no rows adds nothing. Trimming runs before the enqueue, so the queue can
      // hold one bucket more than the window length.
      if( rowCount > 0 )
      {
        while( ErrorQ.Count > plotWindowLength )
          ErrorQ.Dequeue();
        if ( set == SetType.Train )
        {
          // Fill the train half of the last bucket when it is empty, otherwise start a new bucket.
          // Example: a train epoch makes bucket 0 with an empty validation half, the next
          // validation epoch fills it, and the following train epoch makes bucket 1.
          if( lastShiped != null && lastShiped.TError.data == null )
            lastShiped.setT(rowCount, plotErr);
          else
            ErrorQ.Enqueue( lastShiped = new Bucket(epc++, rowCount, plotErr, noll));
        }
        else
        {
          if( lastShiped != null && lastShiped.VError.data == null )
            lastShiped.setV(rowCount, plotErr);
          else
            ErrorQ.Enqueue( lastShiped = new Bucket(epc++, rowCount, noll, plotErr));
        }
        // Prepares the next epoch: virgin makes the next SetSignal replace plotErr, and dirty
        // tells the control that new data is queued.
        rowCount=0;
        dirty=virgin=true;
      }
    }

		// Exposed to the Delta Terminators GUI control. Not possible to use
    // the general idea because we need special buffer for Error_vs_Epoch.
		internal BufferingReceiver TrainBuffer { get { return trainBuffer; } }
    internal BufferingReceiver ValidBuffer { get { return validBuffer; } }
    internal Matrix[] ValidB { get { return validBuffer.GetBuffer(); } }
    internal Matrix[] TrainB { get { return trainBuffer.GetBuffer(); } }
    #endregion
    #region Description
    public string Description
    { get { return 
    "The Delta Terminator is a differential comparator.\n" +
    "It is used to terminate a forward signal pass in a supervised system."; } }
    #endregion

    #region SettingProvider Members
		public SettingTable GetSettings()
		{
			return new DeltaSettings(this).GetSettings();
		}
    #endregion

	  /// <summary>
	  /// Confusion_Matrix is only accepted while there are at least two channels.
	  /// </summary>
	  public enum DiplayType : byte
	  {
	    Error_vs_Epoch,
	    Output_vs_Target,
	    Confusion_Matrix
	  }
    #region Private inner class hack for Buffering
    class BufferModule : BufferingReceiver
	  {
	  }
    #endregion
	}
  #region Bucket
  /// <summary>
  /// One epoch's train and validation error sums with their sample counts; a half whose matrix has
  /// null data counts zero samples until setT or setV fills it.
  /// </summary>
  class Bucket
  {
      public Matrix TError;
      public Matrix VError;
      public int TSamples, VSamples;
      public int Epoch;

      public Bucket(int epoch, int samples, Matrix tError, Matrix vError)
      {
          TError = tError;
          VError = vError;
          Epoch = epoch;
          TSamples = (tError.data == null ? 0 : samples);
          VSamples = (vError.data == null ? 0 : samples);
      }
      public void setT(int samp, Matrix m){ TError = m; TSamples = samp; }
      public void setV(int samp, Matrix m){ VError = m; VSamples = samp; }
  }
  #endregion
}
