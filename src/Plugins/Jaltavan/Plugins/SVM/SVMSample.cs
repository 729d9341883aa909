namespace Jaltavan.Plugins.SVM
{
    /// <summary>
    /// Summary description for SVMSample.
    /// </summary>
    public class SVMSample
    {
        /// <summary>
        /// Class label; SVMSet stores it as the last matrix column and truncates it back to int on
        /// load.
        /// </summary>
        private int classField;

        private float[] instance;
        /// <summary>
        /// Property ClassField 
        /// </summary>
        public int ClassField
        {
            get { return classField; }
            set { classField = value; }
        }

        /// <summary>
        /// Property Data 
        /// </summary>
        public float[] Data
        {
            get { return instance; }
            set { instance = value; }
        }

        /// <summary>
        /// The array is stored by reference, so later changes by the caller show through Data.
        /// </summary>
        public SVMSample(float[] inst, int clF)
        {
            instance = inst;
            classField = clF;
        }
    }
}
