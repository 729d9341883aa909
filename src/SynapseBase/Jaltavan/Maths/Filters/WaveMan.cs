#region Using

using System;
using System.Xml;
using System.Collections.Generic;
using Jaltavan.Maths.Filters;

#endregion

namespace Jaltavan.Maths.Filters
{
    /// <summary>
    /// Manages digital wavelet filters - deserializes from xml format
    /// </summary>
    public class WaveMan
    {
        private List<DigitalFilter> wavelets = new List<DigitalFilter>();

        #region Methods

        /// <summary>
        /// Adds digital filters wavelets.
        /// </summary>
        /// <param name="filters">The filters.</param>
        public void Load(params DigitalFilter[] filters)
        {
            // Filters are appended as given, so duplicates are kept and Get returns the first
            // match.
            wavelets.AddRange(filters);
        }

        /// <summary>
        /// Deserializes as xml the wavelets.
        /// </summary>
        /// <param name="waveDoc">The wave doc.</param>
        public void Load(XmlDocument waveDoc)
        {
            try
            {
                // If no FilterBank element exists, the exception is swallowed and nothing is
                // loaded.
                XmlNode n = waveDoc.SelectSingleNode("//FilterBank");
                foreach (XmlNode node in n.ChildNodes)
                {
                    try
                    {
                        // Each child node becomes a filter even when its parse fails, since
                        // FromXml catches its own errors; text or comment nodes may be added with
                        // null name and family.
                        DigitalFilter filter = new DigitalFilter();
                        filter.FromXml(node);
                        this.wavelets.Add(filter);
                    }
                    catch
                    {
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Gets the specified filter by family and name.
        /// </summary>
        /// <param name="family">The family of the filter (ex. dyadic).</param>
        /// <param name="name">The name of the filter.</param>
        /// <returns></returns>
        public DigitalFilter Get(string family, string name)
        {
            foreach (DigitalFilter filter in this.wavelets)
            {
                // Matching ignores case; a filter with a null Name or Family throws here.
                if ((filter.Name.ToLower() == name.ToLower()) && (filter.Family.ToLower() == family.ToLower()))
                {
                    return filter;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the families.
        /// </summary>
        /// <returns>The type of filter (ex. dyadic).</returns>
        public string[] GetFamilies()
        {
            List<string> fams = new List<string>();
            foreach (DigitalFilter filter in this.wavelets)
            {
                // Comparison here is case-sensitive, unlike Get, so families differing only in
                // case are listed separately.
                if (!fams.Contains(filter.Family))
                {
                    fams.Add(filter.Family);
                }
            }
            return fams.ToArray();
        }

        /// <summary>
        /// Gets the wavelet names to a specified families
        /// </summary>
        /// <param name="family">The family.</param>
        /// <returns></returns>
        public string[] GetWaveletNames(string family)
        {
            List<string> names = new List<string>();

            foreach (DigitalFilter filter in this.wavelets)
            {
                // Exact, case-sensitive match, so "Dyadic" finds nothing that Get("Dyadic", ...)
                // would find.
                if (filter.Family == family)
                    names.Add(filter.Name);
            }
            return names.ToArray();
        }

        #endregion
    }
}
