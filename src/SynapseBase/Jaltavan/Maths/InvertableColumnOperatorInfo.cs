using System;
using System.Xml.Serialization;
using Jaltavan.Core;

namespace Jaltavan.Maths {
    public interface InvertableColumnOperatorInfo : XMLAddable, ICloneable {

        /// <summary>
        /// Operate and InvertOperation are expected to be inverse, so applying one after the other
        /// returns the columns unchanged.
        /// </summary>
        void Operate(Matrix m);
        void InvertOperation(Matrix m);
        /// <summary>
        /// Compares two operator descriptions without relying on reference equality, which Clone
        /// would defeat.
        /// </summary>
        bool SameAs(InvertableColumnOperatorInfo invertableColumnOperatorInfo);
        /// <summary>
        /// Reads the description back from the element AddXML wrote.
        /// </summary>
        void LoadFromNode(System.Xml.XmlNode x);
       

      
    }
}
