using System;
using System.Collections.Generic;
using System.Xml;
using Jaltavan.Core;

namespace Jaltavan.Fuzzy
{
    /// <summary>
    /// A fuzzy inference system. The sets of the input variables give the degrees of their
    /// values, each rule fires with the degree of its condition (AND the smaller, OR the larger),
    /// a concluded set is clipped at that degree (implication by AND), the clipped sets of an
    /// output are joined (aggregation by OR), and the output's value is the centroid of the
    /// result.
    /// </summary>
    public class FuzzySystem
    {
        static BasicLibrary<MembershipFunction> mflib = new BasicLibrary<MembershipFunction>();

        /// <summary>
        /// Points of the scaled 0..1 range at which an output is sampled for its centroid.
        /// </summary>
        const int samples = 1001;

        string guid = Guid.NewGuid().ToString();
        List<FuzzyVariable> variables = new List<FuzzyVariable>();
        List<FuzzyRule> rules = new List<FuzzyRule>();
        FuzzyHedge[] hedges = new FuzzyHedge[] {
            new PowerHedge("very", 2), new PowerHedge("extremely", 3), new PowerHedge("somewhat", 0.5) };
        FuzzyOperator and = new MinOperator();
        FuzzyOperator or = new MaxOperator();
        bool fixedscale;

        public FuzzySystem()
        { }

        /// <summary>
        /// Every membership function type the program has loaded, one instance each. Filled on
        /// first use, once the functions have registered their types.
        /// </summary>
        public static BasicLibrary<MembershipFunction> MFLib
        {
            get
            {
                if (mflib.Length == 0)
                    mflib.LoadItems(TypeHolder.GetTypes(typeof(MembershipFunction)));
                return mflib;
            }
        }

        public List<FuzzyVariable> Variables
        {
            get { return variables; }
        }

        public List<FuzzyRule> Rules
        {
            get { return rules; }
        }

        public FuzzyHedge[] Hedges
        {
            get { return hedges; }
        }

        public FuzzyOperator AND
        {
            get { return and; }
        }

        public FuzzyOperator OR
        {
            get { return or; }
        }

        /// <summary>
        /// If true, outputs are given on -1..1 instead of on their own Min..Max range.
        /// </summary>
        public bool Fixedscale
        {
            set { fixedscale = value; }
            get { return fixedscale; }
        }

        /// <summary>
        /// Validates every rule, so each one's Error is up to date; true if all of them parse.
        /// </summary>
        public bool Validate()
        {
            bool valid = true;
            foreach (FuzzyRule r in rules)
                if (!r.Validate(this))
                    valid = false;
            return valid;
        }

        /// <summary>
        /// Infers the values of the output variables from those of the inputs. Rules that do
        /// not parse are left out; an output no rule fires for takes the middle of its range.
        /// </summary>
        public void Evalute()
        {
            foreach (FuzzyVariable v in variables)
                if (v.Output)
                    foreach (FuzzySet s in v.Sets)
                        s.MFunction.Cutoff = 0;

            foreach (FuzzyRule r in rules)
                if (r.Validate(this))
                    r.Fire(this);

            foreach (FuzzyVariable v in variables)
                if (v.Output)
                    v.Value = Defuzzify(v);
        }

        double Defuzzify(FuzzyVariable v)
        {
            double area = 0, moment = 0;
            for (int i = 0; i < samples; i++)
            {
                double x = (double)i / (samples - 1);
                double mu = 0;
                foreach (FuzzySet s in v.Sets)
                    mu = or.Operate(mu, and.Operate(s.MFunction.Cutoff, s.MFunction.Evaluate(x)));
                area += mu;
                moment += mu * x;
            }
            double c = area > 0 ? moment / area : 0.5;
            if (fixedscale)
                return 2 * c - 1;
            return v.Min + c * (v.Max - v.Min);
        }

        /// <summary>
        /// Writes the variables with their sets, each set's function as a plug-in, and the rules
        /// as their text.
        /// </summary>
        public XmlDocument ToXml()
        {
            XMLProducer writer = new XMLProducer(guid, typeof(FuzzySystem), true);
            foreach (FuzzyVariable v in variables)
            {
                writer.WriteStartElement("Variable");
                writer.WriteAttributeString("name", v.Name);
                writer.WriteAttributeString("min", XmlConvert.ToString(v.Min));
                writer.WriteAttributeString("max", XmlConvert.ToString(v.Max));
                writer.WriteAttributeString("output", XmlConvert.ToString(v.Output));
                foreach (FuzzySet s in v.Sets)
                    writer.EnclosePlugin(s.MFunction, "Set", "name", s.Name);
                writer.WriteEndElement();
            }
            foreach (FuzzyRule r in rules)
                writer.WriteElementString("Rule", r.RuleString);
            return writer.Close();
        }

        public void FromXml(XmlDocument xml)
        {
            XmlNode node = XMLProducer.RootNode(xml);
            variables.Clear();
            rules.Clear();
            foreach (XmlNode vn in node.SelectNodes("Variable"))
            {
                FuzzyVariable v = new FuzzyVariable(vn.Attributes["name"].Value,
                    XmlConvert.ToDouble(vn.Attributes["min"].Value),
                    XmlConvert.ToDouble(vn.Attributes["max"].Value));
                v.Output = XmlConvert.ToBoolean(vn.Attributes["output"].Value);
                foreach (XmlNode sn in vn.SelectNodes("Set"))
                    v.Sets.Add(new FuzzySet(sn.Attributes["name"].Value,
                        XMLProducer.GetLoadedPlugin<MembershipFunction>(sn)));
                variables.Add(v);
            }
            foreach (XmlNode rn in node.SelectNodes("Rule"))
                rules.Add(new FuzzyRule(rn.InnerText));
        }
    }
}
