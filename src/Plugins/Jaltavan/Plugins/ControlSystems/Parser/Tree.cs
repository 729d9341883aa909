/*
 * Generic tree whose nodes hold a value, a parent link and a child list created on the first
 * AddKid; the root's parent is null.
 */
using System.Collections.Generic;

namespace Jaltavan.Plugins.ControlSystems.Parser
{
	public class Tree<T>
	{
		public Node Root;
		
		public Tree( T root)
		{
			this.Root = new Node(root, null);
		}

		public class Node
		{
			public T Core;
			public Node Dad;
			public List<Node> Kids;

			public Node(T core, Node dad)
			{ 
				this.Core = core;
				this.Dad = dad;
			}

			public void AddKid(T kid)
			{
				if(Kids == null)
					Kids = new List<Node>();
				Kids.Add(new Node(kid, this));
			}
		}
	}
}
