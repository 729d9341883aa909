/*
 * Exposes a discrete wavelet decomposition filter to the settings UI, with icons, a category and a
 * description. GetSettings maps the current wavelet back to a family index and a wavelet index,
 * then returns four entries whose callbacks write to the base filter's properties and call
 * OnFilterChanged. The family list, the wavelet-name list and both indices are shared between
 * GetSettings and those callbacks.
 */
using System.Collections.Generic;
using System.Drawing;
using DWTProp;
using Jaltavan.Core;
using Jaltavan.Data;
using static Jaltavan.Maths.Filters.DWTSys;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;


namespace Jaltavan.Plugins.Data
{
    public class DWTFilterGUI : DWTFilter, GUnitFilter, SettingProvider
    {
        private int wavfam;
        private int wav;

        private List<string> filters;
        private List<string> families;

        /// <summary>
        /// The wavelet-name list starts with the first family's names, so at least one family must
        /// exist or families[0] throws.
        /// </summary>
        public DWTFilterGUI()
        {
            families = new List<string>(WaveletManager.GetFamilies());
            filters = new List<string>(WaveletManager.GetWaveletNames(families[0]));
        }

        public Image GetSmallIcon()
        {
            return Resources.dwt16;
        }

        public Image GetMediumIcon()
        {
            return Resources.dwt32;
        }

        public Image GetLargeIcon()
        {
            return Resources.dwt64;
        }

        /// <summary>
        /// Reports DWTFilter, not this class, as the base type.
        /// </summary>
        public override System.Type GetBaseType()
        {
            return typeof(DWTFilter);
        }

        #region DescribedItem Members

        public string Category
        {
            get { return "Temporal"; }
        }

        public string Description
        {
            get { return "Performs a Discrete Wavelet decomposition on a signal"; }
        }

        #endregion

        public SettingTable GetSettings()
        {
            SettingTable t = new SettingTable();

            // With no wavelet set, wavfam becomes -1, which sends both indices to the fallback of
            // 0 below.
            if (WaveletFilter == null)
                wavfam = -1;
            else
                wavfam = families.IndexOf(WaveletFilter.Family);

            
            // The wavelet list is rebuilt only for a known family, so the Wavelet entry offers
            // names from that family.
            if (wavfam != -1)
            {
                filters = new List<string>(WaveletManager.GetWaveletNames(WaveletFilter.Family));
                wav = filters.IndexOf(WaveletFilter.Name);
            }

            // If either lookup fails, both indices become 0; a known family with an unknown
            // wavelet name still shows the first family.
            if (wavfam == -1 || wav == -1)
            {
                wavfam = wav = 0;
            }

            t["DWT", "Feature"] = new SettingIndexedStringList(SelectedFeature,
                IncommingInfo.GetNames(),
                "Feature to be decomposed",
                delegate(int f)
                {
                    SelectedFeature = f;
                    OnFilterChanged();
                });

            t["DWT", "Family"] = new SettingIndexedStringList(wavfam, families.ToArray(),
                "Wavelet family",
                delegate(int idx)
                {
                    wavfam = idx;
                    // A new family resets the wavelet to its first entry, and filters is replaced
                    // so the Wavelet callback indexes the new list.
                    wav = 0;

                    filters = new List<string>(WaveletManager.GetWaveletNames(families[idx]));
                    
                    WaveletFilter = WaveletManager.Get(families[idx], filters[0]);
                    OnFilterChanged();
                });

            t["DWT", "Wavelet"] = new SettingIndexedStringList(wav, filters.ToArray(),
                "Wavelet filter",
                delegate(int idx)
                {
                    wav = idx;
                    // Relies on wavfam and filters as last set by GetSettings or the Family
                    // callback.
                    WaveletFilter = WaveletManager.Get(families[wavfam], filters[idx]);
                    OnFilterChanged();
                });

            t["DWT", "Level"] = new SettingInt(DecompLevel, "Level of decomposition.",
                delegate(int b)
                {
                    DecompLevel = b;
                    OnFilterChanged();
                });

            return t;
        }
    }
}
