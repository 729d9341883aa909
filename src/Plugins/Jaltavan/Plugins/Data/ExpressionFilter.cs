/*
 * Appends computed columns to data passing through a filter, one column per formula, evaluated row
 * by row. ExpressionFilter holds the formulas and a target column. When the outgoing column layout
 * is built, it resolves the target's position and each formula's referenced columns. Apply then
 * appends one evaluated column per formula to each output buffer. ExpressionExp turns a formula
 * into postfix tokens, checks every token, trial-runs it before accepting it, and evaluates it on
 * a string stack for each row. BuildOutgoingInfo has to run before Apply; LockDown and XML loading
 * store positions that the next build turns back into columns.
 */
using System;
using System.Collections.Generic;
using Jaltavan.Maths;
using System.Text.RegularExpressions;
using Jaltavan.Util;
using Jaltavan.Data;
using System.Reflection;
using Jaltavan.Core;
using System.Xml;

namespace Jaltavan.Plugins.Data
    {
    /// <summary>
    /// Filter whose output is its input plus one appended column per formula in spawn, in list
    /// order.
    /// </summary>
    public class ExpressionFilter : Jaltavan.Data.CoreUnitFilter
        {
        /// <summary>
        /// Column whose value the token "d" reads in every formula; after LockDown its Name is null
        /// and pos alone identifies it.
        /// </summary>
        ColumnInfo targetCol;
        public ExpressionFilter()
            {
            name = "Expression";
            }

        /// <summary>
        /// Where to write expressions to
        /// </summary>
        public ColumnInfo Target
            {
            get
                {
                return targetCol;
                }
            set
                {
                targetCol = value;
                }
            }

        /// <summary>
        /// Formulas in output order; each contributes exactly one appended column.
        /// </summary>
        protected List<ExpressionExp> spawn = new List<ExpressionExp>();

        /// <summary>
        /// Maps column descriptors to their current indices in the incoming layout, throwing on the
        /// first one not present so the caller can report a missing reference.
        /// </summary>
        protected virtual int[] locate(ColumnInfo[] infos)
            {
            FilterInfo fi = IncommingInfo;
            int[] pass = new int[infos.Length];
            for(int i = 0;i<infos.Length;i++)
                {
                pass[i] = fi.IndexOf(infos[i]);
                if (pass[i] < 0)
                    throw new ArgumentOutOfRangeException("Missing Feature '" + infos[i].Name + "'");
                }
            return pass;
            }

        /// <summary>
        /// Index of the target column in the incoming layout, or -1 when it is not found; Apply
        /// does nothing while it is negative.
        /// </summary>
        int pos = -1;
        /// <summary>
        /// Clones the incoming layout and appends one column per formula. Along the way it fixes
        /// pos and rebinds each formula's RefPos to the current incoming indices of the columns it
        /// references.
        /// </summary>
        protected override FilterInfo BuildOutgoingInfo(FilterInfo incommingInfo)
            {
            FilterInfo outInfo = incommingInfo.GClone();
            //
            // target column
            //
            if (targetCol.Name == null && pos >= 0) //from memory  after load
                targetCol = outInfo[pos]; //could fail
            else
                pos = outInfo.IndexOf(targetCol);

            //
            // spawn columns
            //
            if (pos >= 0)
                {
                try
                    {
                    foreach (ExpressionExp e in spawn)
                        {
                        // The formula's column is appended before its references are resolved, so
                        // a failure below leaves this column added and stops the loop before the
                        // remaining formulas' columns are appended.
                        outInfo.Add(e.Info);
                        if (e.Map == null)
                            {
                            // Once per lifetime (or after LockDown), referenced positions are
                            // turned into column descriptors so later layouts can be re-resolved
                            // by identity through locate. The map is kept only when every
                            // position is found, so a formula corrected later is bound afresh.
                            ColumnInfo[] map = new ColumnInfo[e.RefPos.Length];
                            for (int i = 0; i < map.Length; i++)
                                map[i] = outInfo[e.RefPos[i]];
                            e.Map = map;
                            }
                        // Re-resolving by descriptor each time keeps RefPos correct when incoming
                        // columns are reordered between builds.
                        e.RefPos = locate(e.Map);
                        }
                    }
                catch(Exception)
                    {
                    // Any failure, from an out-of-range stored position or an unresolved
                    // descriptor, ends in this single error message.
                    SetError("Missing referenced feature");
                    }
                }
            else if (targetCol.Name != null)
                SetError("Missing source feature '" + targetCol.Name + "'");
            //
            return outInfo;
            }

        /// <summary>
        /// Changes to data before sent to learner
        /// </summary>
        public override void Apply(DataUnit du)
            {
            // Without a resolved target column the data passes through unchanged.
            if (pos < 0)
                return;
            // Each of the three buffer slots is handled independently; an absent (null) slot is
            // skipped.
            for (int dsId = 0; dsId < 3; dsId++)
                {
                if(du.OutputBuffer[dsId] != null)
                    {
                    Matrix m = du.OutputBuffer[dsId].Data;
                    // An empty buffer still gets the extra columns, so its column count matches
                    // the outgoing layout.
                    if (m.data.Length == 0)
                        {
                        du.OutputBuffer[dsId].Data = new Matrix(0, m.Columns + spawn.Count);
                        }
                    else
                        {
                        // The original matrix comes first and each formula's single-column result
                        // follows, matching the order in which BuildOutgoingInfo appended the
                        // columns.
                        List<Matrix> ml = new List<Matrix>(spawn.Count + 1);
                        ml.Add(m);
                        foreach (ExpressionExp e in spawn)
                            ml.Add(e.Expand(m, pos));
                        du.OutputBuffer[dsId].Data = Matrix.Concat(true, ml.ToArray());
                        }
                    }
                }
            Info = IncommingInfo;
            }

        /// <summary>
        /// Converts the target to its stored position and clears every formula's map. The next
        /// BuildOutgoingInfo then picks the target by index and rebuilds the maps from the stored
        /// RefPos positions.
        /// </summary>
        public override void LockDown()
            {
            if (targetCol.Name != null)
                {
                pos = IncommingInfo.IndexOf(targetCol);
                // A null Name is the signal BuildOutgoingInfo uses to take the target column from
                // pos.
                targetCol.Name = null;
                foreach (ExpressionExp e in spawn)
                    e.Map = null;
                }
            base.LockDown();
            }

        #region xml

        /// <summary>
        /// Serialises the base filter state, the target as a position, and for each formula its
        /// text, output name, reference positions and random seed.
        /// </summary>
        public override XmlDocument ToXml()
            {
            XMLProducer xp = new XMLProducer(guid, typeof(ExpressionFilter), true);

            xp.EncloseBaseXML(base.ToXml());

            // Only the index is written, not the column name, so a loaded filter finds its target
            // by position.
            xp.WriteElementString("Target", pos.ToString());

            // EncodeName makes any column name usable as an attribute value and is reversed by
            // DecodeName when loading; saving the seed keeps "rnd" values reproducible after
            // reload.
            foreach (ExpressionExp e in spawn)
                xp.WriteElementStringCDWithAtrib("Expression", e.Expression, "name", System.Xml.XmlConvert.EncodeName(e.TargetName),
                    "refCols", Integer.Encode(true, e.RefPos), "seed", e.Seed.ToString());
            return xp.Close();
            }

        /// <summary>
        /// Rebuilds the state written by ToXml; formulas are appended to any already present.
        /// </summary>
        public override void FromXml(XmlDocument xml)
            {
            base.FromXml(XMLProducer.ExtractBaseXML(xml));

            XmlNode node = XMLProducer.RootNode(xml);
            // Restores the target only as a position; the name stays unset, so BuildOutgoingInfo
            // takes the column at this index.
            pos = int.Parse(node["Target"].InnerText);
            foreach (XmlNode n in node.SelectNodes("Expression"))
                {
                string colname = System.Xml.XmlConvert.DecodeName(n.Attributes["name"].Value);

                // The constructor parses and validates the text, which throws ArgumentException
                // for a stored formula that no longer parses.
                ExpressionExp exp = new ExpressionExp(colname, n.InnerText);
                // Stored positions replace the default 0..n sequence the parse produced; Map is
                // still null, so the next build binds them to columns.
                exp.RefPos = Integer.Decode(n.Attributes["refCols"].Value);
                exp.Seed = int.Parse(n.Attributes["seed"].Value);
                spawn.Add(exp);
                }
            }
        #endregion

        #region operators convinient to do

        /// <summary>
        /// Lazily built on each enumeration through the int indexer, so it reflects the current
        /// list and any overridden GetExpression.
        /// </summary>
        public IEnumerable<Expression> Expressions
            {
            get
                {
                for (int i = 0; i < spawn.Count; i++)
                    yield return this[i];
                }
            }

        /// <summary>
        /// The getter builds a fresh name/formula pair; setting renames the output column and
        /// replaces the formula through SetExpression, which validates it.
        /// </summary>
        public Expression this[int idx]
            {
            get
                {
                return new Expression(spawn[idx].TargetName, GetExpression(idx));
                }
            set
                {
                spawn[idx].TargetName = value.Name;
                SetExpression(idx, value.Expr);
                }
            }

        /// <summary>
        /// Renames the first formula whose output name matches case-insensitively; throws
        /// KeyNotFoundException when none matches.
        /// </summary>
        public void SetName(string name, string newName)
            {
            foreach (ExpressionExp e in spawn)
                {
                if (e.TargetName.Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                    e.TargetName = newName;
                    return;
                    }
                }
            throw new KeyNotFoundException(name);
            }

        /// <summary>
        /// Looks up a formula by output name, ignoring case and using the first match; reading an
        /// unknown name throws.
        /// </summary>
        public string this[string name]
            {
            get
                {
                
                for (int i = 0; i < spawn.Count; i++)
                    {
                    if (spawn[i].TargetName.Equals(name, StringComparison.OrdinalIgnoreCase))
                        return GetExpression(i);
                    }
                throw new KeyNotFoundException(name);
                }
            set
                {

                for (int i = 0; i < spawn.Count; i++)
                    {
                    if (spawn[i].TargetName.Equals(name, StringComparison.OrdinalIgnoreCase))
                        {
                        SetExpression(i, value);
                        return;
                        }
                    }
                // Assigning to an unknown name adds a new formula instead of failing.
                Add(name, value);
                }
            }

        public int Count
            {
            get { return spawn.Count; }
            }


        /// <summary>
        ///  get expression by idx
        /// </summary>
        protected virtual string GetExpression(int idx)
            {
            return spawn[idx].Expression;
            }
        /// <summary>
        ///  set Expression by idx 
        /// </summary>
        protected virtual void SetExpression(int idx,string exp)
            {
            spawn[idx].Expression = exp;
            }

        /// <summary>
        /// Adds a formula at the end; the ExpressionExp constructor throws ArgumentException when
        /// the text is invalid, and then nothing is added.
        /// </summary>
        public virtual void Add(string newName, string express)
            {
            spawn.Add(new ExpressionExp(newName, express));
            }

        /// <summary>
        /// Removes the first formula whose output name matches case-insensitively, throwing
        /// KeyNotFoundException when none does.
        /// </summary>
        public void Remove(string name)
            {
            for (int i = 0; i < spawn.Count; i++)
                {
                if (spawn[i].TargetName.Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                    RemoveAt(i);
                    return;
                    }
                }
            throw new KeyNotFoundException(name);
            }

        public virtual void RemoveAt(int idx)
            {
            spawn.RemoveAt(idx);
            }
        #endregion
        }

    /// <summary>
    /// Name and formula text pair returned and accepted by the filter's int indexer.
    /// </summary>
    public struct Expression
        {
        public string Name;
        public string Expr;
        public Expression(string name,string expr)
            {
            Name = name;
            Expr = expr;
            }
        }




    /// <summary>
    /// One formula compiled to postfix tokens plus the output column it fills. It also holds the
    /// positions of the input columns it reads and, after binding, the descriptors of those
    /// columns.
    /// </summary>
    public class ExpressionExp
        {
        public int[] RefPos
            {
            get { return refPos; }
            set { refPos = value; }
            }

        public int Seed
            {
            get { return seed; }
            set { seed = value; }
            }

        /// <summary>
        /// Postfix tokens evaluated by Expand; replaced only after a new formula passes its trial
        /// run.
        /// </summary>
        string[] exops;
        ColumnInfo info;
        Random rnd;
        bool usesRnd;
        /// <summary>
        /// Columns in xontext referenced in the expression
        /// </summary>
        int[] refPos;
        string expression;
        ColumnInfo[] map;

        /// <summary>
        /// Operator symbols used to tell unary from binary minus during evaluation and to accept
        /// operator tokens during validation.
        /// </summary>
        string[] ops = OperatorManger.AllOperators;
        /// <summary>
        /// Shared by every evaluation, so one instance must not evaluate from two threads at once.
        /// </summary>
        TransaprentStack<string> stack = new TransaprentStack<string>(4, 2.0);
        /// <summary>
        /// Defaults to the tick count at construction, so new formulas draw different random
        /// sequences unless a seed is assigned.
        /// </summary>
        int seed = System.Environment.TickCount;
        public ExpressionExp(string targetName, string exp)
            {
            // Set before the formula is assigned because the setter's trial run relies on popping
            // an empty stack throwing when operands are missing.
            stack.ThrowExceptionOnEmpty = true;
            Expression = exp;
            info = new ColumnInfo(targetName);
            }

        /// <summary>
        /// Expand an array of data according to expression
        /// </summary>
        public Matrix Expand(Matrix m,int column)
            {
            return Expand(m, column, refPos);
            }

        /// <summary>
        /// Evaluates the postfix tokens once per row of m and returns an m.Rows x 1 column. Here
        /// column is the index read by "d", and refpos maps each "$n" reference to a column of m.
        /// </summary>
        protected Matrix Expand(Matrix m, int column,int[] refpos)
            {
            double d0,d1;
            double rnd = 0;
            Matrix expansion = new Matrix(m.Rows, 1);

            // Reseeding on each call gives identical random values for the same row order on every
            // call, for example across the buffers in Apply.
            if (usesRnd)
                this.rnd = new Random(seed);

            for (int r = 0; r < m.Rows; r++)
                {
                if (usesRnd)
                    rnd = 2*this.rnd.NextDouble() - 1;
                // Each row starts from an empty stack.
                stack.FakeClear();
                foreach(string item in exops)
                    { 
                    switch(item)
                        {
                        // Comparison and logic results are pushed as bool text "True"/"False",
                        // which Parse reads back as 1.0 and 0.0.
                        case "==":
                            d1 = Parse(stack.QPop(), m, r, column, refpos, rnd);
                            d0 = Parse(stack.QPop(), m, r, column, refpos, rnd);
                            stack.Push((d0 == d1).ToString());
                            break;
                        case "!=":
                            d1 = Parse(stack.QPop(), m, r, column, refpos, rnd);
                            d0 = Parse(stack.QPop(), m, r, column, refpos, rnd);
                            stack.Push((d0 != d1).ToString());
                            break;
                        case ">":
                            d1 = Parse(stack.QPop(), m, r, column, refpos, rnd);
                            d0 = Parse(stack.QPop(), m, r, column, refpos, rnd);
                            stack.Push((d0 > d1).ToString());
                            break;
                        case "<":
                            d1 = Parse(stack.QPop(), m, r, column, refpos, rnd);
                            d0 = Parse(stack.QPop(), m, r, column, refpos, rnd);
                            stack.Push((d0 < d1).ToString());
                            break;
                        case ">=":
                            d1 = Parse(stack.QPop(), m, r, column, refpos, rnd);
                            d0 = Parse(stack.QPop(), m, r, column, refpos, rnd);
                            stack.Push((d0 >= d1).ToString());
                            break;
                        case "<=":
                            d1 = Parse(stack.QPop(), m, r, column, refpos, rnd);
                            d0 = Parse(stack.QPop(), m, r, column, refpos, rnd);
                            stack.Push((d0 <= d1).ToString());
                            break;
                        // The right operand is read as a percentage: 5 >> 300 tests 5 > 3 and
                        // yields True.
                        case ">>":
                            d1 = Parse(stack.QPop(), m, r, column, refpos, rnd);
                            d0 = Parse(stack.QPop(), m, r, column, refpos, rnd);
                            stack.Push((d0 > d1 / 100).ToString());
                            break;
                        // The left operand is read as a percentage: 250 << 3 tests 2.5 < 3 and
                        // yields True.
                        case "<<":
                            d1 = Parse(stack.QPop(), m, r, column, refpos, rnd);
                            d0 = Parse(stack.QPop(), m, r, column, refpos, rnd);
                            stack.Push((d0 / 100 < d1).ToString());
                            break;
                        // Numbers are pushed in round-trip format so no precision is lost when
                        // Parse converts them back.
                        case "+":
                            d1 = Parse(stack.QPop(), m, r, column, refpos, rnd);
                            d0 = Parse(stack.QPop(), m, r, column, refpos, rnd);
                            stack.Push((d0 + d1).ToString("R"));
                            break;
                        case "-":
                            d1 = Parse(stack.QPop(), m, r, column, refpos, rnd);
                            // The minus is treated as unary when no operand remains below it or
                            // the item below is an operator symbol; for example "-" applied to 4
                            // pushes -4.
                            if (stack.Count == 0 || Array.IndexOf(ops, stack.Peek()) >= 0)
                                {
                                // it was a negation
                                stack.Push((-d1).ToString("R"));
                                }
                            else
                                {
                                d0 = Parse(stack.QPop(), m, r, column, refpos, rnd);
                                stack.Push((d0 - d1).ToString("R"));
                                }
                            break;
                        case "*":
                            d1 = Parse(stack.QPop(), m, r, column, refpos, rnd);
                            d0 = Parse(stack.QPop(), m, r, column, refpos, rnd);
                            stack.Push((d0 * d1).ToString("R"));
                            break;
                        case "/":
                            d1 = Parse(stack.QPop(), m, r, column, refpos, rnd);
                            d0 = Parse(stack.QPop(), m, r, column, refpos, rnd);
                            stack.Push((d0 / d1).ToString("R"));
                            break;
                        case "%":
                            d1 = Parse(stack.QPop(), m, r, column, refpos, rnd);
                            d0 = Parse(stack.QPop(), m, r, column, refpos, rnd);
                            stack.Push((d0 % d1).ToString("R"));
                            break;
                        case "&&":
                        case "&":
                            d1 = Parse(stack.QPop(), m, r, column, refpos, rnd);
                            d0 = Parse(stack.QPop(), m, r, column, refpos, rnd);
                            stack.Push((d0 != 0 && d1 != 0).ToString());
                            break;
                        case "||":
                        case "|":
                            d1 = Parse(stack.QPop(), m, r, column, refpos, rnd);
                            d0 = Parse(stack.QPop(), m, r, column, refpos, rnd);
                            stack.Push((d0 != 0|| d1 != 0).ToString());
                            break;
                        case "^":
                            d1 = Parse(stack.QPop(), m, r, column, refpos, rnd);
                            d0 = Parse(stack.QPop(), m, r, column, refpos, rnd);
                            stack.Push(Math.Pow(d0, d1).ToString("R"));
                            break;
                        // Casting truncates toward zero, so 2.7 gives 2 and -2.7 gives -2.
                        case "int":
                            d1 = Parse(stack.QPop(), m, r, column, refpos, rnd);
                            stack.Push(((int)d1).ToString());
                            break;

                        // Operands, references and constants are pushed unchanged and converted
                        // only when an operator consumes them.
                        default:
                            stack.Push(item);
                            break;
                        }
                    }
                // The row's value is whatever is on top after all tokens; a formula with too few
                // operands throws here or at an earlier pop.
                expansion[r] = Parse(stack.QPop(), m, r, column, refpos, rnd);
                }
            return expansion;

            }

        /// <summary>
        /// Interprets a symbol,
        /// </summary>
        /// <param name="s">symbol to be interpreted, unlike the name implies, it can also be a scalar </param>
        static double Parse(string s,Matrix A,int r, int c,int[] relay,double rnd)
            {
            string[] parts;
            if (s[0] == '$')
                {
                // "$3$p2" splits into "", "3", "p2": reference 3, two rows below the current row;
                // "m" counts upward and a bare number is an absolute row.
                parts = s.Split('$');
                if (parts.Length > 2)
                    {
                    if (parts[2][0] == 'p')
                        r += Convert.ToInt32(parts[2].Substring(1));
                    else if (parts[2][0] == 'm')
                        r -= Convert.ToInt32(parts[2].Substring(1));
                    else
                        r = Convert.ToInt32(parts[2]);

                    // Row offsets that fall outside the matrix give double.Epsilon rather than
                    // throwing.
                    if (r < 0)
                        return double.Epsilon;//treat as Nan
                    if (r >= A.Rows)
                        return double.Epsilon; // treat as Nan
                    }
                // The reference number is an index into relay, not a column of A; relay supplies
                // the real column.
                return A[r, relay[Convert.ToInt32(parts[1])]];
                }


            switch (s)
                {
                case "d":
                case "D":
                    // Reads the target column's value at the current row.
                    return A[r, c];
                    
                case "r":
                case "R":
                    return r;
                case "PI":
                case "pi":
                case "Pi":
                    return Math.PI;
                case "e":
                    return Math.E;
                case "eps":
                    return double.Epsilon; 
                case "RND":
                case "Rnd":
                case "rnd":
                     return rnd;
                case "True":
                    return 1.0;
                case "False":
                     return 0.0;

                default:
                    // Both this conversion and the ToString calls above use the current culture,
                    // so values pushed during evaluation parse back consistently.
                    return Convert.ToDouble(s);
                }
            }

        public ColumnInfo Info
            {
            get { return info; }
            }

        public string TargetName
            {
            get { return info.Name; }
            set { info.Name = value; }
            }

        public string Expression
            {
            get { return expression; }
            set {
                usesRnd = false;
                // A lone "=" not already part of "==", ">=", "<=" or "!=" becomes "==", so "a=b"
                // compares; the next two lines turn a single "|" or "&" into "||" or "&&".
                string parsed = new Regex("([^=><!]=)(?!=)").Replace(value, "$1=");
                parsed = new Regex(@"([^|]\|)(?!\|)").Replace(parsed, "$1|");
                parsed = new Regex("([^&]&)(?!&)").Replace(parsed, "$1&");
                // Parsing happens before any state changes, so a formula the parser rejects leaves
                // the previous formula in place.
                string[] postFix = new Expressionist().ParseToRPN(parsed).ToArray();
                int maxCol = -1, cid;

                // Accepts "$n" optionally followed by "$", an optional p or m, and digits, as in
                // "$2", "$2$p1" or "$2$4".
                Regex validExp = new Regex(@"^\$\d+(\$[pm]?\d*)?$");
                for (int i = 0; i < postFix.Length; i++)
                    {
                    try
                        {
                        // References are only checked for shape and used to find the highest
                        // column index they use; they are not evaluated here.
                        if (postFix[i][0] == '$')
                            {
                            if (!validExp.Match(postFix[i]).Success)
                                throw new System.ArgumentException("The expression contains a corrupt reference '" + postFix[i] + "'.");
                            cid = Convert.ToInt32(postFix[i].Split('$')[1]); // we WILL find it.
                            if (maxCol < cid)
                                maxCol = cid;
                            continue;
                            }
                        else if (postFix[i] == "int" || postFix[i].Equals("d", StringComparison.OrdinalIgnoreCase) || Array.IndexOf(ops, postFix[i]) >= 0)
                            continue;
                        else if(postFix[i].Equals("rnd", StringComparison.OrdinalIgnoreCase))
                            {
                            usesRnd = true; // will set seed in expand
                            continue;
                            }
                        // Every other token is trial-parsed without data, so an unknown word
                        // surfaces as a conversion failure. "d" is skipped above because it needs
                        // a matrix.
                        Parse(postFix[i], default(Matrix), 0, 0, new int[0], 0);
                        }
                    catch (Exception e)
                        {
                        throw new System.ArgumentException("The expression contains unknown symbol '" + postFix[i] + "'.", e);
                        }
                    }
                // The previous tokens are kept so a failed trial run can restore them.
                string[] temp = exops;
                try
                    {
                    // A 1x1 trial with every reference mapped to column 0 checks only that
                    // operators and operands balance, without needing real data.
                    int[] refrences = new int[maxCol + 1];
                    exops = postFix;
                    Matrix m = new Matrix(1, 1);
                    Expand(m,0, refrences);
                    expression = value;
                    // A new formula reads the incoming columns by position, "$n" column n, until
                    // BuildOutgoingInfo binds them to the columns themselves.
                    if (refPos == null || refPos.Length != maxCol + 1)
                        {
                        refPos = Integer.Array(maxCol + 1);
                        map = null;
                        }
                    }
                catch (Exception e)
                    {
                    // On failure the old tokens come back and the expression text was never
                    // replaced, so the object keeps its last valid formula.
                    exops = temp;
                    bool overflow = e is StackOverflowException;
                    throw new System.ArgumentException("The expression is invalid." + (overflow ? "Operators and operands don't match." : ""), e);
                    }
                }
            }

        public ColumnInfo[] Map
            {
            get { return map; }
            set { map = value; }
            }
        }
    }
