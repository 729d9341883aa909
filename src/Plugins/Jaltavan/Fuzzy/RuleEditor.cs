using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Jaltavan.Fuzzy {
	public partial class RuleEditor : Form {

		/// <summary>
		/// An enumerator to help keep track of possible highlighted rules.
		/// </summary>
		enum Marking {
			Selectable = 1,
			NotSelectable = 2,
		}

		/// <summary>
		/// An enumerator to help keep track of possible rule allignments.
		/// </summary>
		[Flags()]
		enum OType {
			/// <summary>
			/// Values combine, e.g. Var | Set is 3.
			/// </summary>
			Var = 1,
			Set = 2,
			Hedge = 4,
			Operator = 8,
		}

		
		private FuzzySystem sys;
		protected string[] keys;
		/// <summary>
		/// The variable whose set is expected next; null means any set may follow.
		/// </summary>
		private FuzzyVariable lastVar;

		#region Norm Methods

		/// <summary>
		/// Tells you if the name is a fuzzy set of the system.
		/// </summary>
		/// <param name="name">The name of the possible fuzzy set.</param>
		/// <returns>True if the set is part of the fuzzy system.</returns>
		public bool IsFuzzySet(string name) {
			return IsFuzzySet(name, false);
		}

		/// <summary>
		/// Checks to see if the name is a fuzzy set of the system.
		/// </summary>
		/// <param name="name">The name to check.</param>
		/// <param name="assign">If true, the last variable is cleared when the set is found.</param>
		/// <returns>True if the set is part of the fuzzy system.</returns>
		public bool IsFuzzySet(string name, bool assign) {
			foreach (FuzzyVariable v in sys.Variables) {
				foreach (FuzzySet set in v.Sets) {
					// Case is ignored and the first match among all variables wins.
					if (set.Name.ToLower() == name.ToLower()) {
						if (assign) {
							// A set completes a clause, so no variable is awaited any more.
							lastVar = null;
						}
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Checks to determine if the name is a variable in the fuzzy system.
		/// </summary>
		/// <param name="name">The name to be tested.</param>
		/// <returns>True if the variable is a fuzzy varible (i.e. labled 'name').</returns>
		public bool IsFuzzyVariable(string name) {
			return IsFuzzyVariable(name, false);
		}

		/// <summary>
		/// Checks to determine if the name is a variable in the fuzzy system.
		/// </summary>
		/// <param name="name">The name of the variable.</param>
		/// <param name="assign">If true, the found variable becomes the last variable.</param>
		/// <returns>True if the variable is a fuzzy variable (i.e. labeled 'name').</returns>
		public bool IsFuzzyVariable(string name, bool assign) {
			foreach (FuzzyVariable v in sys.Variables) {
				if (v.Name.ToLower() == name.ToLower()) {
					if (assign) {
						lastVar = v;
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Determines if the hedge in question is a hedge, ignoring case.
		/// </summary>
		/// <param name="name">Name bound to the hedge.</param>
		/// <returns>True if the hedge is in the system.</returns>
		public bool IsFuzzyHedge(string name) {
			foreach (FuzzyHedge h in sys.Hedges) {
				if (h.LinguisticName.ToLower() == name.ToLower()) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Determines if the keyword given is allowed. The name must equal the keyword
		/// and the keyword must be one of the known keywords.
		/// </summary>
		/// <param name="name">The string to be tested, presumably the keyword.</param>
		/// <param name="keyword">The Keyword to test with.</param>
		/// <returns>The truth value of the containment.</returns>
		public bool IsFuzzyKeyword(string name, string keyword) {
			// The first compare is case-sensitive; the lookup in keys ignores case.
			if (name != keyword) {
				return false; //Just a shortcut.
			}
			foreach (string fk in keys) {
				if (fk.ToLower() == keyword.ToLower()) {
					//We found the keyword. So it is one.
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Determines if the given operator is and fuzzy operator.
		/// </summary>
		/// <param name="name">The operator to check.</param>
		/// <returns>True if the operator is known by this system.</returns>
		public bool IsFuzzyOperator(string name) {
			if (name.ToLower() == "and") {
				return true;
			}
			if (name.ToLower() == "or") {
				return true;
			}
			// The system's own AND and OR tokens are accepted too.
			if (name.ToLower() == sys.AND.Token) {
				return true;
			}
			if (name.ToLower() == sys.OR.Token) {
				return true;
			}
			return false;
		}

		#endregion

		#region Rule Runtime

		public RuleEditor() {
			InitializeComponent();
		}

		public void LoadSystem(FuzzySystem sys) {
			this.sys = sys;
			// A null system is stored, but the trees and list keep their old contents.
			if (sys == null) {
				return;
			}
			partTree.Nodes.Clear();
			hedgeTree.Nodes.Clear();
			ruleList.Items.Clear();
			TreeNode root = new TreeNode("System");
			root.ImageIndex = 0;
			root.SelectedImageIndex = 0;
			TreeNode node, node2;
			foreach (FuzzyVariable fv in sys.Variables) {
				node = new TreeNode(fv.Name);
				node.Tag = fv;
				if (fv.Output) {
					node.ImageIndex = 2;
					node.SelectedImageIndex = 2;
				} else {
					node.ImageIndex = 1;
					node.SelectedImageIndex = 1;
				}
				foreach (FuzzySet fs in fv.Sets) {
					node2 = new TreeNode(fs.Name);
					node2.Tag = fs;
					node2.ImageIndex = 3;
					node2.SelectedImageIndex = 3;
					node.Nodes.Add(node2);
				}
				root.Nodes.Add(node);
			}
			partTree.Nodes.Add(root);
			partTree.ExpandAll();

			node = new TreeNode("Hedges");
			foreach (FuzzyHedge fh in sys.Hedges) {
				node2 = new TreeNode(fh.LinguisticName);
				node2.Tag = fh;
				node.Nodes.Add(node2);
			}

			TreeNode node3 = new TreeNode("Operators");
			node3.ImageIndex = 1;
			node3.SelectedImageIndex = 1;
			TreeNode nodeAnd = new TreeNode("and");
			nodeAnd.Tag = sys.AND;
			nodeAnd.ImageIndex = 1;
			nodeAnd.SelectedImageIndex = 1;
			TreeNode nodeOr = new TreeNode("or");
			nodeOr.Tag = sys.OR;
			nodeOr.ImageIndex = 1;
			nodeOr.SelectedImageIndex = 1;
			node3.Nodes.AddRange(new TreeNode[] { nodeOr, nodeAnd });

			TreeNode node4 = new TreeNode("Keywords");
			node4.SelectedImageIndex = 2;
			node4.ImageIndex = 2;
			// IsFuzzyKeyword loops over keys, so LoadSystem must run before MarkValid or any
			// keyword check.
			keys = new string[] { "if", "then", "is", "not" };
			foreach (string key in keys) {
				node2 = new TreeNode(key);
				// Keyword nodes are tagged with the system so no variable, set, hedge or operator
				// test matches them.
				node2.Tag = sys;
				node2.SelectedImageIndex = 2;
				node2.ImageIndex = 2;
				node4.Nodes.Add(node2);
			}

			hedgeTree.Nodes.Add(node4);
			hedgeTree.Nodes.Add(node3);
			hedgeTree.Nodes.Add(node);
			hedgeTree.ExpandAll();
			foreach (FuzzyRule r in sys.Rules) {
				SetRule(r);
			}
			// Called directly because setting ruleTB.Text to "" when it is already empty raises no
			// TextChanged, and the trees would stay unmarked.
			MarkValid(ruleTB.Text);
		}
		#endregion

		#region Rule Editing

		private void addRuleBtn_Click(object sender, EventArgs e) {
			AddRule(ruleTB.Text);
		}

		protected void AddRule(string rule) {
			// Only the exact empty string is rejected; whitespace still becomes a rule.
			if (rule == "") {
				return;//Can't have blank rules.
			}
			// The list item is added before the rule joins sys.Rules.
			FuzzyRule fr = SetRule(rule);
			sys.Rules.Add(fr);
			sys.Validate();
		}

		private void SetRule(FuzzyRule fr) {
			ListViewItem lvi = new ListViewItem();
			lvi.Tag = fr;
			if (fr.Validate(sys)) {
				lvi.SubItems.Add(fr.RuleString);
				lvi.ImageIndex = 1;
			} else {
				lvi.SubItems.Add(fr.RuleString);
				lvi.SubItems[0].ForeColor = Color.Red;
				lvi.ToolTipText = fr.Error;
				lvi.ImageIndex = 0;
			}
			ruleList.Items.Add(lvi);
			// Clearing the box raises TextChanged, which re-marks the trees.
			ruleTB.Text = "";
		}

		private FuzzyRule SetRule(string rule) {
			if (rule == "") {
				return null; //sanity check.
			}
			FuzzyRule fr = new FuzzyRule(rule);
			SetRule(fr);
			return fr;
		}

		private void partTree_DoubleClick(object sender, EventArgs e) {
			AppendSelNode(partTree);
		}

		private void hedgeTree_DoubleClick(object sender, EventArgs e) {
			AppendSelNode(hedgeTree);
		}

		private void AppendSelNode(TreeView tv) {
			if (tv.SelectedNode == null) {
				return;
			}
			TreeNode tn = tv.SelectedNode;
			string current = ruleTB.Text;
			ruleTB.Text = BuildString(tn, current);
		}

		private void partTree_BeforeCollapse(object sender, TreeViewCancelEventArgs e) {
			// Keeps the part tree fully expanded.
			e.Cancel = true;
		}

		protected string BuildString(TreeNode element, string current) {
			if (current == "" || new string(current.ToCharArray()).Trim() == "") {
				current += "if ";
			}
			// After "if" alone, only a variable or a set may come next.
			if (current.Trim().ToLower() == "if") {
				if (element.Tag is FuzzyHedge || element.Tag is FuzzyOperator) {
					return current; //Don't add any hedges or operators first!!!!
				}
				current = VarNSet(element, current, false);
				return current.Replace(" ", " ");
			}
			string[] pieces = current.ToLower().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			string last = pieces[pieces.Length - 1];

			// These checks are not exclusive, so one click can pass several of them and append
			// more than once.
			if (last.Contains(")")) {
				current = AddIf<FuzzyOperator>(element, current);
				current += (element.Text == "then") ? " then " : "";
			}
			if (last.Contains("(")) {
				current = VarNSet(element, current, false);
			}
			if (IsFuzzyVariable(last)) {
				current = SetNHedge(element, current, true);
				current += (element.Text == "is") ? " is " : "";
				current += (element.Text == "is not") ? " is not " : "";
			}
			if (IsFuzzySet(last)) {
				current = AddIf<FuzzyOperator>(element, current);
				current += (element.Text == "then") ? " then " : "";
			}
			if (IsFuzzyHedge(last)) {
				// A set after a hedge must belong to lastVar, the variable named before the hedge.
				current = AddIf<FuzzySet>(element, current, lastVar);
			} else if (IsMultiPartFuzzyHedge(pieces)) {
				current = AddIf<FuzzySet>(element, current, lastVar);
			}
			if (last.ToLower() == "then") {
				current = VarNSet(element, current, true);
			}
			if (last.ToLower() == "is" || last.ToLower() == "not") {
				current = SetNHedge(element, current, false);
			}
			if (IsFuzzyOperator(last)) {
				// An operator after "then" continues the output side.
				current = VarNSet(element, current, current.Contains(" then "));
			}
			// Each pass halves runs of spaces, so up to four spaces collapse to one; five spaces
			// end as two.
			return current.Replace("  ", " ").Replace("  ", " ");
		}

		private string AddIf<T>(TreeNode element, string current, object fatherTag) {
			// The type test runs first, so Parent is only read for set nodes, which always sit
			// under a variable node.
			if (element.Tag is T && element.Parent.Tag == fatherTag) {
				return current + " " + element.Text + " ";
			}
			return current;
		}
		private string AddIf<T>(TreeNode element, string current) {
			if (element.Tag is T) {
				return current + " " + element.Text + " ";
			}
			return current;
		}

		/// <summary>
		/// output false builds the condition side, true builds the side after "then".
		/// </summary>
		private string VarNSet(TreeNode element, string current, bool output) {
			if (element.Tag is FuzzyVariable && (element.Tag as FuzzyVariable).Output == output) {
				current += element.Text + " is ";
				lastVar = element.Tag as FuzzyVariable;
			}
			if (element.Tag is FuzzySet && (element.Parent.Tag as FuzzyVariable).Output == output) {
				// A set node adds its whole "variable is set" clause, which completes it, so
				// lastVar is cleared.
				current += element.Parent.Text + " is " + element.Text;
				lastVar = null;
			}
			return current;
		}

		private string SetNHedge(TreeNode element, string current, bool isme) {
			// isme is true right after a variable name, where "is" has not been typed yet.
			string i = isme ? " is " : " ";
			if (element.Tag is FuzzyHedge) {
				current += i + element.Text + " ";
			}
			// Only a set of lastVar may follow here.
			if (element.Tag is FuzzySet && (element.Parent.Tag as FuzzyVariable) == lastVar) {
				current += i + element.Text;
				lastVar = null;
			}
			return current;
		}
		#endregion

		#region Event Handleing
		private void ruleTB_TextChanged(object sender, EventArgs e) {
			MarkValid(ruleTB.Text);
		}

		public void mfe_SystemChangedEvent(FuzzySystem sender, object e) {
			LoadSystem(sys);
		}
		#endregion

		public void MarkValid(string text) {
			foreach (TreeNode tn in hedgeTree.Nodes) {
				UnMarkAll(tn);
			}
			foreach (TreeNode tn in partTree.Nodes) {
				UnMarkAll(tn);
			}
			text = text.Trim();
			text = text.ToLower();
			// Read before the empty check; it decides whether variables and sets are offered from
			// the output side.
			bool then = text.Contains(" then");
			if (text == "") {
				MarkKeyword("if"); //Hey its a new rule.
				MarkVarSet(OType.Var | OType.Set, then);
				return;
			}
			// Pads parentheses so they split as their own tokens, e.g. "(x" becomes " ( x ".
			text = text.Replace("(", " ( ");
			text = text.Replace(")", " ) ");
			// tokens is never empty here because the trimmed text is not blank.
			string t1 = text.ToLower();
			string[] tokens = t1.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			string lastToken = tokens[tokens.Length - 1];
			if (IsFuzzyKeyword(lastToken, "if")) {
				//anything but hedges and operators should be allowed here.
				MarkVarSet(OType.Var | OType.Set, then);
				return;
			}
			if (lastToken == ")") {
				Mark(OType.Operator);
				return;
			}
			if (lastToken == "(") {
				MarkVarSet(OType.Var | OType.Set, then);
				return;
			}
			// assign is true so lastVar narrows the offered sets to this variable's.
			if (IsFuzzyVariable(lastToken, true)) { //Sets last variable as the thing we are talking about.
				//Mark hedges, and fuzzysets.
				Mark(OType.Hedge);
				MarkVarSet(OType.Set, then);
				MarkKeyword("is", "is not");
				return;
			}
			// IsFuzzySet runs first, so lastVar is cleared even when the rule already has "then";
			// such a set then falls through to the later checks.
			if (IsFuzzySet(lastToken, true) && !text.Contains("then")) {
				Mark(OType.Operator);
				MarkKeyword("then");
				return;
			}
			if (IsFuzzyKeyword(lastToken, "then")) {
				MarkVarSet(OType.Var | OType.Set, then);
				return;
			}
			if (IsFuzzyKeyword(lastToken, "is") || IsFuzzyKeyword(lastToken, "not")) {
				//Mark hedges, sets.
				Mark(OType.Hedge);
				MarkVarSet(OType.Set, then);
				if (IsFuzzyKeyword(lastToken, "is")) {
					MarkKeyword("not"); //"x is not y" -and- "x is y" is acceptable
				}
				return;
			}
			if (IsFuzzyOperator(lastToken)) {
				MarkVarSet(OType.Var | OType.Set, then);
				return;
			}
			if (IsFuzzyHedge(lastToken)) {
				MarkVarSet(OType.Set, then);
				return;
			}
			if (IsMultiPartFuzzyHedge(tokens)) {
				MarkVarSet(OType.Set, then);
				return;
			}
		}

		/// <summary>
		/// Joins trailing tokens from the end, e.g. ["if","x","is","very","much"] tests "much",
		/// "very much", "is very much", "x is very much"; index 0 is never included.
		/// </summary>
		private bool IsMultiPartFuzzyHedge(string[] blocks) {
			string hedge = "";
			for (int i = blocks.Length - 1; i > 0; i--) {
				hedge = blocks[i] + " " + hedge;
				if (IsFuzzyHedge(hedge.Trim())) {
					return true;
				}
			}
			return false;
		}

		private void MarkVarSet(OType typ, bool output) {
			if ((typ & OType.Var) == OType.Var) {
				foreach (TreeNode root in partTree.Nodes) {
					foreach (TreeNode node in root.Nodes) {
						if (node.Tag is FuzzyVariable && (node.Tag as FuzzyVariable).Output == output) {
							SetMark(node, Marking.Selectable);
						}
					}
				}
			}
			if ((typ & OType.Set) == OType.Set) {
				foreach (TreeNode root in partTree.Nodes) {
					foreach (TreeNode node in root.Nodes) {
						if (node.Tag is FuzzyVariable) {
							// A null lastVar offers the sets of every variable on the matching
							// side.
							if (node.Tag as FuzzyVariable == lastVar || lastVar == null) {
								if ((node.Tag as FuzzyVariable).Output == output) {
									foreach (TreeNode n in node.Nodes) {
										SetMark(n, Marking.Selectable);
									}
								}
							}
						}
					}
				}
			}
		}

		private void Mark(OType typ) {
			if ((typ & OType.Hedge) == OType.Hedge) {
				foreach (TreeNode root in hedgeTree.Nodes) {
					MarkType(typeof(FuzzyHedge), root);
				}
			}
			if ((typ & OType.Operator) == OType.Operator) {
				foreach (TreeNode root in hedgeTree.Nodes) {
					MarkType(typeof(FuzzyOperator), root);
				}
			}
		}

		private void MarkType(Type t, TreeNode root) {
			if (root.Tag != null) {
				// The interface test lets tag types that implement t count as well.
				if (root.Tag.GetType() == t || root.Tag.GetType().GetInterface(t.FullName) != null) {
					SetMark(root, Marking.Selectable);
				}
			}
			foreach (TreeNode node in root.Nodes) {
				MarkType(t, node);
			}
		}

		private void MarkKeyword(params string[] keywords) {
			foreach (TreeNode root in hedgeTree.Nodes) {
				// Found by the root text set in LoadSystem; renaming that node breaks keyword
				// marking.
				if (root.Text == "Keywords") {
					foreach (TreeNode node in root.Nodes) {
						foreach (string s in keywords) {
							if (node.Text == s) {
								SetMark(node, Marking.Selectable);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Gray is the not-selectable baseline that SetMark turns blue.
		/// </summary>
		private void UnMarkAll(TreeNode root) {
			root.ForeColor = Color.Gray;
			foreach (TreeNode node in root.Nodes) {
				UnMarkAll(node);
			}
		}

		private void SetMark(TreeNode n, Marking m) {
			switch (m) {
				case Marking.Selectable: {
					n.ForeColor = Color.Blue;
					break;
				}
				case Marking.NotSelectable: {
					n.ForeColor = Color.Gray;
					break;
				}
			}
		}

		private void ruleList_SelectedIndexChanged(object sender, EventArgs e) {
			if (ruleList.SelectedItems.Count > 0) {
				chnRuleBtn.Enabled = true;
				delRuleBtn.Enabled = true;
				// SubItems[1] is the rule column; SubItems[0] belongs to the icon column.
				ruleTB.Text = ruleList.SelectedItems[0].SubItems[1].Text;
			} else {
				ruleTB.Text = "";
				chnRuleBtn.Enabled = false;
				delRuleBtn.Enabled = false;
			}
		}

		private void chnRuleBtn_Click(object sender, EventArgs e) {
			if (ruleList.SelectedItems.Count < 1) {
				return;
			}
			// Read before deleting, because removing the selected item changes the selection and
			// that handler clears ruleTB.
			string rule = ruleTB.Text;
			DelSelRule();
			AddRule(rule);
		}

		private void delRuleBtn_Click(object sender, EventArgs e) {
			DelSelRule();
		}

		private void DelSelRule() {
			if (ruleList.SelectedItems.Count < 1) {
				return;
			}
			FuzzyRule x = null;
			foreach (FuzzyRule r in sys.Rules) {
				// Compares references, so only the exact rule object tagged on the item matches.
				if (r == ruleList.SelectedItems[0].Tag as FuzzyRule) {
					x = r;
				}
			}
			if (x != null) {
				sys.Rules.Remove(x);
			}
			// The list item is removed even when no matching rule is in sys.Rules.
			ruleList.Items.Remove(ruleList.SelectedItems[0]);
		}

		private void closeBtn_Click(object sender, EventArgs e) {
			// Hidden rather than closed so it can be shown again; ControlBox is off, so this
			// button is the way out.
			Visible = false;
			sys.Validate();
		}

		private void ruleList_ItemMouseHover(object sender, ListViewItemMouseHoverEventArgs e) {
			// Only invalid rules get a tooltip, so hovering one shows its error in the title bar.
			if (e.Item.ToolTipText != "") {
				Text = e.Item.ToolTipText;
			} else {
				Text = "Synapse: Fuzzy Rule Editor";
			}
		}
	}
}
