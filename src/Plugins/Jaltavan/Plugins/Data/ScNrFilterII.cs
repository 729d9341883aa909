using System;
using System.Collections.Generic;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Maths;
using Jaltavan.Data;
using Jaltavan.Util;


namespace Jaltavan.Plugins.Data
{
  /// <summary>
  /// Data normalizer including row/col wise operations.
  /// </summary>
  public class ScNrFilterII : CoreUnitFilter {
    [Serializable]
    public struct Index<T> : IEquatable<Index<T>>, IComparable<Index<T>>
    {
      public int Pos;
      public T Val;
      public Index(int p, T v)
      {
        Pos = p;
        Val = v;
      }

      public bool Equals(Index<T> other)
      {
        return Pos == other.Pos;
      }

      public int CompareTo(Index<T> other)
      {
        return Pos - other.Pos;
      }
    }
    #region Index members
    public enum AdaptationMode : byte {
      Fluid, Growing, Fixed
    }
    public enum Action : byte { Preserve, Scale, Normalize, Range }
    public enum RAction : byte { Preserve, Scale, Normalize }
    public enum WorkMode : byte { Auto, Individual, Range }

    protected SortedList<int, ScaleInfo> sDump;
    protected SortedList<int, NormalizeInfo> nDump;
    protected Dictionary<ColumnInfo, ScaleInfo> scaleDepot
      = new Dictionary<ColumnInfo, ScaleInfo>();
    protected Dictionary<ColumnInfo, NormalizeInfo> normalDepot
      = new Dictionary<ColumnInfo, NormalizeInfo>();

    RangedOperation<InvertableColumnOperatorInfo>[] infoRange;

    protected ColumnSelection<Action> actions;
    protected ColumnSelection<Action>.ColSelIndex[] actionIdx
      = new ColumnSelection<Action>.ColSelIndex[0];
    protected ScaleInfo rangeScale;
    protected NormalizeInfo rangeNormal;
    private int rangeThreshold = 200;
    private RAction rangeAction = RAction.Scale;
    private int lastCount;
    private WorkMode workMode;
    private AdaptationMode adaptation;
    #endregion

    private double min = -1, max = 1, nxs = 2.5;

    public ScNrFilterII()
    {
      name = "Nomalize";
      rangeScale = new ScaleInfo(0, 0, min, max);
      rangeNormal = new NormalizeInfo(0, 1, 0, nxs);
      ContextChanged += new SingleEventHandler<Context>(AsContextChanged);
      GuidChanged += new SingleEventHandler<string>(AsGuidChanged);
    }

    public int RangeThreshold {
      get { return rangeThreshold; }
      set { rangeThreshold = value; }
    }

    public WorkMode RangeMode {
      get { return workMode; }
      set { workMode = value; }
    }

    public RAction RangeAction {
      get { return rangeAction; }
      set {
        if(rangeAction != (rangeAction = value))
          OnFilterChanged();
      }
    }

    public double RangeScaleMin {
      get { return rangeScale.MinOut; }
      set {
        if(rangeScale.MinOut != (rangeScale.MinOut = value))
          OnFilterChanged();
      }
    }

    public double RangeScaleMax {
      get { return rangeScale.MaxOut; }
      set {
        if(rangeScale.MaxOut != (rangeScale.MaxOut = value))
          OnFilterChanged();
      }
    }

    public double RangeNormalN {
      get { return rangeNormal.N; }
      set {
        if(rangeNormal.N != (rangeNormal.N = value))
          OnFilterChanged();
      }
    }
    public AdaptationMode Mode {
      get { return Adaptation; }
      set { Adaptation = value; }
    }
    public AdaptationMode Adaptation {
      get { return adaptation; }
      set {
        if (adaptation != (adaptation = value))
          OnFilterChanged();
      }
    }
    protected virtual AdaptationMode DeployMode {
      get { return Adaptation; }
    }

    public double Min 
    {
      get { return min; }
      set {
        min = value;
        // go through all scaled columns and set up the right boundries.
        foreach (ColumnSelection<Action>.ColSelIndex csi in actions.IntersectionIndex(IncommingInfo, Action.Scale)) {
          ColumnInfo ci = IncommingInfo[csi.Pos];
          ScaleInfo si;
          if (!scaleDepot.TryGetValue(ci, out si))
            si = new ScaleInfo(0, 0, value, max);
          else
            si.MinOut = value;
          scaleDepot[ci] = si;
        }
      }
    }

    public double Max 
    {
      get { return max; }
      set {
        max = value;
        // go through all scaled columns and set up the right boundries.
        foreach (ColumnSelection<Action>.ColSelIndex csi in actions.IntersectionIndex(IncommingInfo, Action.Scale)) {
          ColumnInfo ci = IncommingInfo[csi.Pos];
          ScaleInfo si;
          if (!scaleDepot.TryGetValue(ci, out si))
            si = new ScaleInfo(0, 0, min, value);
          else
            si.MaxOut = max;
          scaleDepot[ci] = si;
        }
      }
    }

    public double N 
    {
      get { return nxs; }
      set {
        nxs = value;
        // go through all scaled columns and set up the right boundries.
        foreach (ColumnSelection<Action>.ColSelIndex csi in actions.IntersectionIndex(IncommingInfo, Action.Normalize)) {
          ColumnInfo ci = IncommingInfo[csi.Pos];
          NormalizeInfo ni;
          if (!normalDepot.TryGetValue(ci, out ni))
            ni = new NormalizeInfo(0, 1, 1, value);
          else
            ni.N = value;
          normalDepot[ci] = ni;
        }
      }
    }

    #region Data Depot Handling
    /// <summary>
    /// Retrieves the action for a given column on the incomming side.
    /// </summary>
    /// <param name="info"></param>
    /// <returns></returns>
    public Action GetAction(ColumnInfo info)
    {
      return actions[info];
    }

    /// <summary>
    /// Sets the action for a column on the incomming side.
    /// </summary>
    /// <param name="info"></param>
    /// <param name="a"></param>
    public void SetAction(ColumnInfo info, Action a)
    {
      int p = IncommingInfo.IndexOf(info);
      if (p < 0)
        throw new ArgumentException
          ("The ColumnInfo is invalid since it is not found in IncommingInfo.");
      actions[info] = a;
      OnFilterChanged();
    }

    public ScaleInfo GetScale(ColumnInfo info)
    {
      ScaleInfo si;
      if (scaleDepot.TryGetValue(info, out si))
        return si;
      scaleDepot[info] = si = new ScaleInfo(0, 0, min, max);
      return si;
    }

    public void SetScale(ColumnInfo info, ScaleInfo scInfo)
    {
      scaleDepot[info] = scInfo;
      OnFilterChanged();
    }

    public NormalizeInfo GetNormal(ColumnInfo info)
    {
      NormalizeInfo ni;
      if (normalDepot.TryGetValue(info, out ni))
        return ni;
      normalDepot[info] = ni = new NormalizeInfo(0, 1,
        IncommingInfo.RowsIn(SetType.Training), nxs);
      return ni;
    }

    public void SetNormal(ColumnInfo info, NormalizeInfo nInfo)
    {
      normalDepot[info] = nInfo;
      OnFilterChanged();
    }

    public void SetAllActions(Action a)
    {
      FilterInfo info = IncommingInfo;
      for (int i = 0; i < info.Count; i++)
        actions[info[i]] = a;
    }
    #endregion

    #region Event Handling
    /// <summary>
    /// Export data to the context if a guid change is done.
    /// </summary>
    /// <param name="ctx">The string name of the context.</param>
    private void AsGuidChanged(string ctx)
    {
      ExportScaleToContext(infoRange);
    }
    /// <summary>
    /// Export data to the context if present.
    /// </summary>
    /// <param name="ctx"></param>
    private void AsContextChanged(Context ctx)
    {
      if (Context != null) 
        ExportScaleToContext(infoRange);
    }

    private void SelectionChangedListener(ColumnSelection<Action> s)
    {
      OnFilterChanged();
    }
    #endregion

    #region CoreUnit interface
    /// <summary>
    /// When this method is called the filter creates temporary cashes from the
    /// columnselection and the scaledepot. These cashes are used to create
    /// the new columnselection and scaledepot when inquired. Thus, when LockDown
    /// is called one can change data without the scaledepot is destroyed.
    /// This could otherwise happend since the scaledepot is indexed over columns
    /// and not rows (i.e. they are data indipendent) but they will be calculated
    /// when this call is inquried by the analysis core. This happens since the
    /// output info has gone "dirty" due to data changes.
    /// Notes: The other containers are scaleInfo and normalInfo which is
    ///  taken care of in the actions container.
    /// </summary>
    public override void LockDown()
    {
      // LockDown moves per-column settings out of the column-keyed depots into position-keyed
      // dumps, so they survive changes to the incoming columns until BuildOutgoingInfo restores
      // them.
      FilterInfo info = IncommingInfo;
      if (info != null)
      {
        // Columns left at Range are the default state and are not listed, so only explicitly
        // chosen actions reach the dumps.
        actionIdx = actions.ToIndexArray(info, Action.Range);

        sDump = new SortedList<int, ScaleInfo>();
        nDump = new SortedList<int,NormalizeInfo>();
        foreach (ColumnSelection<Action>.ColSelIndex csi in actionIdx)
          switch (csi.Val)
          {
            // GetScale and GetNormal give a column with no depot entry its default info.
            case Action.Scale: sDump.Add(csi.Pos, GetScale(info[csi.Pos]));
              break;
            case Action.Normalize: nDump.Add(csi.Pos, GetNormal(info[csi.Pos]));
              break;
          }

        scaleDepot.Clear();
        normalDepot.Clear();
        lastCount = IncommingInfo.Count;
        // A null actions field is the signal BuildOutgoingInfo uses to rebuild the selection from
        // actionIdx and the dumps.
        actions = null;
        base.LockDown();
      }
    }

    /// <summary>
    /// Calculate the outgoing info for the filter.
    /// 
    /// In this method there is one value that could be undefined since it might not be set up in the data.
    /// These values are the scale and normalization boundaries for scaling and normalizing a column. To
    /// remedy this a default value is chosen. Furthermore, this method should set up the index such that
    /// all values are defined but this is not the case upon xml loading. It is therefore important to
    /// remember this since a load sets up the tables as dumps and leaves the filter in state where the
    /// actions are undefined. This is in accordence with the behaviour of the LockDown method and this
    /// fact is use to restore the dump data into the action-field if it isn't already set up.
    /// </summary>
    /// <param name="incommingInfo"></param>
    /// <returns></returns>
    protected override FilterInfo BuildOutgoingInfo(FilterInfo incommingInfo)
    {
      // With 200 as threshold, a 201-column table in Auto mode is treated as ranged, while a
      // 200-column table gets the per-column rangeAction as its default.
      bool useRanges = UseRanges(incommingInfo.Count);
      // use the rangeAction to set up default state for the columnselection, this will
      // be overridden by explicit columnselections.
      Action g = useRanges ? Action.Range : (Action)rangeAction;

      // this is true when we just have LockedDown.
      if (actions == null)
      {
        // first create columnselection without dump data.
        actions = new ColumnSelection<Action>(Action.Range,
          incommingInfo, actionIdx, lastCount);
        // then store the information temporaritly in the actionIdx to not loose
        // the user defined settings from the XML serialization.
        actions.DefaultState = g;
        actions.SelectionChanged += new SingleEventHandler<ColumnSelection<Action>>(SelectionChangedListener);

        // if there are dump data...
        if (sDump != null)
        {
          // ..convert the columnselection to a index array.
          actionIdx = actions.ToIndexArray(incommingInfo, Action.Range);
          ScaleInfo si;
          NormalizeInfo ni;
          // for each index-point,
          foreach (ColumnSelection<Action>.ColSelIndex csi in actionIdx)
            switch (csi.Val)
            {
              case Action.Scale:
                // look if there is a scaleInfo set up in the dumped data, if not omit this column.
                if (!sDump.TryGetValue(csi.Pos, out si))
                  continue;
                // Only positions that still carry Scale after the rebuild are restored; a dump
                // entry at a position with another action is dropped.
                scaleDepot[incommingInfo[csi.Pos]] = si;
                break;
              case Action.Normalize:
                if (nDump.TryGetValue(csi.Pos, out ni))
                  normalDepot[incommingInfo[csi.Pos]] = ni;
                break;
            }
        }
      }
      else
        // if not just loaded from the xml simply set the default state to
        // our new parametrizied value.
        actions.DefaultState = g;

      // lastCount holds the column count the current action index was built for and is handed to
      // the next rebuild.
      lastCount = incommingInfo.Count;
      return incommingInfo;
    }

    /// <summary>
    /// This method is called when the filter apply to the data from the output side
    /// of the data units.
    /// </summary>
    /// <param name="du"></param>
    public override void Apply(DataUnit du)
    {
      RangedOperation<ScaleInfo>[] sR;
      RangedOperation<NormalizeInfo>[] nR;
      RangedOperation<InvertableColumnOperatorInfo>.Range[] rR;
      int[] pR;

      // Gather the internal operations.
      BuildRangedOps(out sR, out nR, out rR, out pR);

      // If adjustments are allowed modulate scales and normals.
      if (adaptation != AdaptationMode.Fixed)
      {
        // local matrix pointer for adaptions values only.
        Matrix m = du[SetType.Training].Data;

        // With fewer than two training rows the learned bounds are degenerate; this only warns and
        // the bounds are still taken.
        if (m.Rows < 2)
        {
          if (sR.Length > 0 || rR != null && rR.Length > 0 && rangeAction == RAction.Scale)
            OnErrorDetected("No Data", "Scale boundries are calculated from an empty set or single data point. This will result in a lot of zeros.", ErrorAlert.Warning, ErrorReportStyle.Console);
          if (nR.Length > 0 || rR != null && rR.Length > 0 && rangeAction == RAction.Normalize)
            OnErrorDetected("No Data", "Normalization boundries are calculated from an empty set or single data point.", ErrorAlert.Warning, ErrorReportStyle.Console);
        }

        // report scale values for adaptability.
        RangedOperation<ScaleInfo>[] sA = ScaleInfo.FromMatrix(m, sR);
        // and normalizations.
        RangedOperation<NormalizeInfo>[] nA = NormalizeInfo.FromMatrix(m, nR);

        // and a rangebased one..
        if (rR != null)
          switch (rangeAction)
          {
            case RAction.Preserve:
              break;
            case RAction.Scale:
              ScaleInfo siOne = ScaleInfo.OneFromMatrix(m, rangeScale, rR);
              // Growing widens the stored bounds with the new ones, Fluid replaces them, and Fixed
              // never reaches this block.
              if (adaptation == AdaptationMode.Growing)
                rangeScale.AdaptTo(siOne);
              else
                rangeScale = siOne;
              break;
            case RAction.Normalize:
              NormalizeInfo niOne = NormalizeInfo.OneFromMatrix(m, rangeNormal.N, rR);
              if (adaptation == AdaptationMode.Growing)
                rangeNormal.AdaptTo(niOne);
              else
                rangeNormal = niOne;
              break;
          }

        // If growing merge info together with present data.
        if (adaptation == AdaptationMode.Growing)
        {
          // ..loop over the scales. sA and sR should have the same elements
          // and be sorted equal since they origin from the same data container,
          // actions.
          for (int i = 0; i < sR.Length; i++)
            // .merge..
            sR[i].Info.AdaptTo(sA[i].Info);
          // ..loop over the normalization.
          for (int i = 0; i < nR.Length; i++)
            // .merge..
            nR[i].Info.AdaptTo(nA[i].Info);
        }
        else
        {
          // simply copy the information.
          sR = sA;
          nR = nA;
        }

        // Learned values are written back to the depots by column so they survive the next
        // BuildRangedOps.
        FilterInfo info = IncommingInfo;
        // Update scale
        for (int i = 0; i < sR.Length; i++)
          scaleDepot[info[sR[i].R.Start]] = sR[i].Info;
        // Update normalization.
        for (int i = 0; i < nR.Length; i++)
          normalDepot[info[nR[i].R.Start]] = nR[i].Info;
      }

      // the operation the filter should perform on the data.
      Signal[] output = du.OutputBuffer;

      // this matrix operation is scalar, i.e. for each element it will call the supplied
      // operators apply method with the element as argument. We need to do this for each
      // dataset. Since the datasets are allocated as an array we simply apply for each index.
      InvertableColumnOperatorInfo r = null;
      // The shared range operator is picked after adaptation so it uses the bounds just updated.
      if (rR != null)
        switch (rangeAction)
        {
          case RAction.Preserve: break;
          case RAction.Scale: r = rangeScale; break;
          case RAction.Normalize: r = rangeNormal; break;
        }
      // The same operators are applied to every non-empty output set, so validation and test data
      // use the training bounds.
      for (int i = 0; i < output.Length; i++)
        if (output[i] != null && output[i].Rows>0)
        {
          MatrixOperator.Operate<ScaleInfo>(output[i].Data, sR);
          MatrixOperator.Operate<NormalizeInfo>(output[i].Data, nR);
          if (rR != null && r!=null)
            MatrixOperator.Operate<InvertableColumnOperatorInfo>(output[i].Data, r, rR);
        }
      // Set up the completed csope state.
      infoRange = new RangedOperation<InvertableColumnOperatorInfo>[sR.Length + nR.Length + (rR == null ? 0 : rR.Length)];
      for (int i = 0; i < sR.Length; i++)
      {
        infoRange[i].R = new RangedOperation<InvertableColumnOperatorInfo>.Range(sR[i].R.Start);
        infoRange[i].Info = sR[i].Info;
      }
      for (int i = 0; i < nR.Length; i++)
      {
        infoRange[sR.Length + i].R = new RangedOperation<InvertableColumnOperatorInfo>.Range(nR[i].R.Start);
        infoRange[sR.Length + i].Info = nR[i].Info;
      }
      if (rR != null)
        for (int i = 0; i < rR.Length; i++)
        {
          infoRange[sR.Length + nR.Length + i].Info = r;
          infoRange[sR.Length + nR.Length + i].R = rR[i];
        }

      // The dumps are cleared here because from now on the depots hold the settings again.
      ExportScaleToContext(infoRange);
      sDump = null;
      nDump = null;
    }
    #endregion

    #region Conversion methods
    public void BuildRangedOps(
      out RangedOperation<ScaleInfo>[] sR,
      out RangedOperation<NormalizeInfo>[] nR,
      out RangedOperation<InvertableColumnOperatorInfo>.Range[] rR,
      out int[] pR
      )
    {
      int sC = 0, nC = 0, pC = 0,
        rC = 0;
      FilterInfo info = IncommingInfo;
      // set up the columnselection as an array, this also denties it
      // it is dirty.
      actionIdx = actions.ToIndexArray(info, Action.Range);

      // step one: find the number of scaled, normalized, preserved and ranged columns.
      foreach (ColumnSelection<Action>.ColSelIndex csi in actionIdx)
        switch (csi.Val)
        {
          case Action.Preserve: pC++; break;
          case Action.Scale: sC++; break;
          case Action.Normalize: nC++; break;
          case Action.Range: rC++; break;
        }

      // size the containers.
      sR = new RangedOperation<ScaleInfo>[sC];
      nR = new RangedOperation<NormalizeInfo>[nC];
      pR = new int[pC];
      // ranges stays null only when every column has an explicit action; otherwise the gaps become
      // range spans.
      List<RangedOperation<InvertableColumnOperatorInfo>.Range> ranges
        = info.Count == pC + sC + nC ? null :
        new List<RangedOperation<InvertableColumnOperatorInfo>.Range>();

      // loop throug each cell and collect the data.
      {
        int cp = 0;
        ScaleInfo si;
        NormalizeInfo ni;
        sC = nC = pC = rC = 0;
        // for each position, cp hops trough the dataset.
        foreach (ColumnSelection<Action>.ColSelIndex csi in actionIdx)
        {
          {
            // encountered an action where action is undefined, hence no filter action
            // should be applied on this range. It does not matter what the action is
            // simply that we have indefied the scope is not sufficient. Range operations
            // are no range extending but guides that also will fore the range operation
            // to terminate.
            if (cp < csi.Pos)
              ranges.Add(new RangedOperation<InvertableColumnOperatorInfo>.Range(cp, csi.Pos - cp));

            // cp always points just past the last listed column, which makes listed columns split
            // the ranged spans.
            cp = csi.Pos + 1;

            switch (csi.Val)
            {
              // compose a SI of a prior found columninfo in the scaledepot.
              case Action.Scale:
                sR[sC++] = new RangedOperation<ScaleInfo>(csi.Pos,
                  scaleDepot.TryGetValue(info[csi.Pos], out si)
                    ? si
                    : new ScaleInfo(0, 0, min, max));
                break;
              // compose a SI of a prior found columninfo in the normalizedepot.
              case Action.Normalize:
                nR[nC++] = new RangedOperation<NormalizeInfo>(csi.Pos,
                  normalDepot.TryGetValue(info[csi.Pos], out ni)
                    ? ni
                    : new NormalizeInfo(0, 1, 1, nxs));
                break;
              case Action.Preserve:
                pR[pC++] = csi.Pos;
                break;
            }
          }
        }
        // Columns after the last listed one form the final span.
        if (cp != info.Count)
          ranges.Add(new RangedOperation<InvertableColumnOperatorInfo>.Range(cp, info.Count - cp));

        rR = ranges == null ? null : ranges.ToArray();
      }
    }
    private bool UseRanges(int n)
    {
      return RangeMode != WorkMode.Individual
        && (RangeMode == WorkMode.Range || n > rangeThreshold);
    }
    #endregion

    private void ExportScaleToContext(RangedOperation<InvertableColumnOperatorInfo>[] op)
    {
      // Nothing is exported before the first Apply, while infoRange is still null.
      if (Context != null && op != null)
        Context.ScaleDepot.Add(
          this, new SimpleFetch<string>(DisplayName), op);
    }

    public InvertableColumnOperatorInfo[] Operation
    {
      get { return infoRange != null ? RangedOperation<InvertableColumnOperatorInfo>.Transform(infoRange) : null; }
    }

    private string DisplayName()
    {
      if (du == null) return null;
      // The name is built from the filter's position in the unit, so the same filter gets a new
      // name after reordering.
      for (int i = 0; i < du.Filters.Count; i++)
        if (du.Filters[i] == this) return du.Name + ".F" + i;
      return du.Name;
    }

    #region XML
    public override XmlDocument ToXml()
    {
      XMLProducer xml = new XMLProducer(guid, typeof(ScNrFilterII), true);
      xml.EncloseBaseXML(base.ToXml());

      xml.WriteElementString("Min", XmlConvert.ToString(min));
      xml.WriteElementString("Max", XmlConvert.ToString(max));
      // DeployMode is written rather than Adaptation so subclasses can store another mode than the
      // one they run with.
      xml.WriteElementString("N", XmlConvert.ToString(N));
      xml.WriteElementString("RangeThreshold", RangeThreshold.ToString());
      xml.WriteElementString("Adaptation", DeployMode.ToString());
      xml.WriteElementString("RangeMode", RangeMode.ToString());
      xml.WriteElementString("RangeAction", RangeAction.ToString());
      rangeScale.AddXML(xml, "RangeScale");
      rangeNormal.AddXML(xml, "RangeNormalization");

      xml.WriteStartElement("Data");
      xml.WriteAttributeString("n", lastCount.ToString());

      // Non-null dumps mean the filter is locked down, so actions is null and the settings must
      // come from the dumps.
      if (sDump != null)
      {
        foreach (KeyValuePair<int, ScaleInfo> kvp in sDump)
          kvp.Value.AddXML(xml, "S", "i", kvp.Key.ToString());
        foreach (KeyValuePair<int, NormalizeInfo> kvp in nDump)
          kvp.Value.AddXML(xml, "N", "i", kvp.Key.ToString());
        // Preserved columns carry no info object, so they are written as bare positions.
        foreach (ColumnSelection<Action>.ColSelIndex csi in actionIdx)
          if (csi.Val == Action.Preserve)
            xml.WriteElementStringWithAtrib("P", null, "i", csi.Pos.ToString());
      }
      else if (actions != null)
      {
        RangedOperation<ScaleInfo>[] sR;
        RangedOperation<NormalizeInfo>[] nR;
        RangedOperation<InvertableColumnOperatorInfo>.Range[] rR;
        int[] pR;
        // Unlocked, the ranged operations are built from the live selection; this also refreshes
        // actionIdx.
        BuildRangedOps(out sR, out nR, out rR, out pR);
        for (int i = 0; i < sR.Length; i++)
          sR[i].Info.AddXML(xml, "S", "i", sR[i].R.Start.ToString());
        for (int i = 0; i < nR.Length; i++)
          nR[i].Info.AddXML(xml, "N", "i", nR[i].R.Start.ToString());
        for (int i = 0; i < pR.Length; i++)
          xml.WriteElementStringWithAtrib("P", null, "i", pR[i].ToString());
      }

      xml.WriteEndElement(); //Data

      return xml.Close();
    }

    /// <summary>
    /// Recieve information from cxml.
    /// </summary>
    /// <param name="xml"></param>
    public override void FromXml(XmlDocument xml)
    {
      // Depots are cleared because restored settings come back through the dumps, which are keyed
      // by position.
      scaleDepot.Clear();
      normalDepot.Clear();
      base.FromXml(XMLProducer.ExtractBaseXML(xml));

      XmlNode root = XMLProducer.RootNode(xml);

      // This is used to determine if we got new format or not.
      XmlNode dataNode = root.SelectSingleNode("Data");
      // A Data node marks the newer format, where the mode is stored as Adaptation; the older
      // format calls it Mode.
      XmlNode tmp = root.SelectSingleNode(dataNode != null ? "Adaptation" : "Mode");

      if (tmp != null)
        Mode = XMLProducer.ParseEnum<AdaptationMode>(tmp.InnerText);
      else
      {
        Mode = AdaptationMode.Fluid;
        OnErrorDetected("XML", "Mode not found in XML. Using Fluid. Check if you need to change this to Fixed.", ErrorAlert.Suggestion, ErrorReportStyle.Log);
      }

      // Min and Max are read without a null check, so a document without them throws here.
      min = XmlConvert.ToDouble(root.SelectSingleNode("Min").InnerText);
      max = XmlConvert.ToDouble(root.SelectSingleNode("Max").InnerText);

      List<ColumnSelection<Action>.ColSelIndex> al = new List<ColumnSelection<Action>.ColSelIndex>();

      // The dumps are filled so the next BuildOutgoingInfo, finding actions null, restores them
      // like after LockDown.
      this.sDump = new SortedList<int, ScaleInfo>();
      this.nDump = new SortedList<int, NormalizeInfo>();

      // if we got a "Data node we got 1.4 data comming. If not we got 1.3 data.
      if (dataNode != null)
      {
        lastCount = int.Parse(dataNode.Attributes["n"].Value);
        // get n values..
        try { nxs = XmlConvert.ToDouble(root.SelectSingleNode("N").InnerText); }
        catch { nxs = 2.5; }
        // get range limit values and action.
        if (!Integer.TryParse(root.SelectSingleNode("RangeThreshold").InnerText, out rangeThreshold))
          rangeThreshold = 200;
        XmlNode tmp2 = root.SelectSingleNode("RangeMode");
        RangeMode = tmp2 == null ? WorkMode.Auto : XMLProducer.ParseEnum<WorkMode>(tmp2.InnerText);
        tmp2 = root.SelectSingleNode("RangeAction");
        RangeAction = tmp2 == null ? RAction.Scale : XMLProducer.ParseEnum<RAction>(tmp2.InnerText);
        rangeScale.LoadFromNode(root["RangeScale"]);
        rangeNormal.LoadFromNode(root["RangeNormalization"]);

        foreach (XmlNode n in dataNode.ChildNodes)
        {
          int pos = int.Parse(n.Attributes["i"].Value);
          switch (n.Name)
          {
            // R entries carry no per-column settings and are skipped.
            case "R":
              continue;
            case "S":
              sDump.Add(pos, ScaleInfo.LoadFNode(n));
              al.Add(new ColumnSelection<Action>.ColSelIndex(pos, Action.Scale));
              break;
            case "N":
              nDump.Add(pos, NormalizeInfo.LoadFNode(n));
              al.Add(new ColumnSelection<Action>.ColSelIndex(pos, Action.Normalize));
              break;
            case "P":
              al.Add(new ColumnSelection<Action>.ColSelIndex(pos, Action.Preserve));
              break;
          }
        }
      }
      else
      {
        bool[] preserved, scale;
        string pN, sN;
        if (!StringEncoder<bool>.TryParse(pN = root.SelectSingleNode("Preserved").InnerText, new Parser<bool>(TryParse), out preserved, "[", "]", ",", " "))
        {
          OnErrorDetected("XML", "Can't parse Preserved", ErrorAlert.Warning, ErrorReportStyle.Console);
          preserved = new bool[0];
        }
        if (!StringEncoder<bool>.TryParse(sN = root.SelectSingleNode("ScaleElseNormalize").InnerText, new Parser<bool>(TryParse), out scale, "[", "]", ",", " "))
        {
          OnErrorDetected("XML", "Can't parse ScaleElseNormalize", ErrorAlert.Warning, ErrorReportStyle.Console);
          scale = new bool[0];
        }

        ScaleInfo.FromNode(root.SelectSingleNode("Scale"));
        NormalizeInfo.FromNode(root.SelectSingleNode("Norm"));

        // The older format stores one flag per column, so the column count equals the Preserved
        // array length.
        lastCount = preserved.Length;
        for (int i = 0; i < lastCount; i++)
        {
          if (preserved[i])
            al.Add(new ColumnSelection<Action>.ColSelIndex(i, Action.Preserve));
          else if (scale[i])
            al.Add(new ColumnSelection<Action>.ColSelIndex(i, Action.Scale));
          else
            al.Add(new ColumnSelection<Action>.ColSelIndex(i, Action.Normalize));
        }
      }

      // BuildRangedOps expects actionIdx in ascending position to compute the range gaps, so the
      // list is sorted.
      al.Sort(new ColumnSelection<Action>.ColSelIndexComparer());
      actionIdx = al.ToArray();
    }

    private static bool TryParse(string str, out bool b)
    {
      b = false;
      // Any text bool.Parse rejects reports failure instead of throwing, so one bad entry fails
      // the whole array parse.
      try { b = bool.Parse(str); return true; }
      catch { return false; }
    }
    #endregion
  }
}
