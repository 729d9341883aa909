/*
 * Presents an equalization filter to the host GUI with icons, a category, a description and an
 * editable settings table. GetSettings builds a new table on each call. Each entry is seeded with
 * the filter's current value and holds a callback that writes edits straight back to the base
 * filter, so the table shows state as of when it was built.
 */
using System;
using System.Drawing;
using Jaltavan.Plugins.Data.GEQ;    

namespace Jaltavan.Plugins.Data
{
  public class EqualizeFilterGUI : EqualizeFilter, Jaltavan.Data.GUnitFilter, Jaltavan.Core.IconProvider, Jaltavan.Settings.SettingProvider, Jaltavan.Core.DescribedItem
  {
    public EqualizeFilterGUI() : base() {}      

    public Image GetSmallIcon() { return Resources.eq16; }
    public Image GetMediumIcon() { return Resources.eq32; }
    public Image GetLargeIcon() { return Resources.eq64; }

    /// <summary>
    /// Reports the plain EqualizeFilter type, not this GUI subclass.
    /// </summary>
    public override Type GetBaseType() { return typeof( EqualizeFilter); }
    public string Category
    {
      get { return "Basic"; }
    }
    public string Description
    {
      get { return "Equalizes the distribution of values of a selected " +
        "feature."; }
    }   

    public Jaltavan.Settings.SettingTable GetSettings()
    {
        Jaltavan.Settings.SettingTable t;
        t = new Jaltavan.Settings.SettingTable();
        // The feature choices are read from IncommingInfo when the table is built, so
        // IncommingInfo must be set first, or GetNames is called on null; the chosen list index is
        // stored as SelectedFeature.
        t["Histogram", "Feature"] =
          new Jaltavan.Settings.Common.SettingIndexedStringList(
              base.SelectedFeature,
              base.IncommingInfo.GetNames(),
              "Feature to be equalized",
              delegate(int f)
              {
                  base.SelectedFeature = f;
              });
        // The edited value is passed to Bins as is, with no range check in this method.
        t["Histogram", "Bins"] =
          new Jaltavan.Settings.Common.SettingInt(
              base.Bins,
              "Number of bins in histogram.",
              delegate(int b)
              {
                 base.Bins = b;
              });
        t["Mode", "FixedSize"] =
          new Jaltavan.Settings.Common.SettingBool(
              base.FixedSize,
              "If true, the number of samples is preserved after equalization. If false data integrity is preserved " +
              "while the number of samples may grow drastically.",
              delegate(bool f)
              {
                  base.FixedSize = f;
              });
        // Training and validation are switched on separately; ChanActive is indexed by the
        // SetType value, so both flags can be on at once.
        t[ "Operation", "Training" ] = 
          new Jaltavan.Settings.Common.SettingBool(
              base.ChanActive[(int)Jaltavan.Data.SetType.Training],
              "Apply to training",
              delegate(bool t1)
              {
                  base.ChanActive[(int)Jaltavan.Data.SetType.Training] = t1;
              } );
        t[ "Operation", "Validation" ] = 
          new Jaltavan.Settings.Common.SettingBool(
              base.ChanActive[(int)Jaltavan.Data.SetType.Validation],
              "Apply to validation",
              delegate(bool t1)
              {
                  base.ChanActive[(int)Jaltavan.Data.SetType.Validation] = t1;
              } );
        // Later edits to the returned table go through the callbacks above to the base filter.
        return t;
    }
  }
}
