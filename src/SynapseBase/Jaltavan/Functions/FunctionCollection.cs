/*
 * Keeps an ordered list of Function objects on top of CollectionBase. SetRange resizes the list by
 * repeating the last entry or trimming from the end, and IsDifferentiable checks the entries'
 * types.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Jaltavan.Maths;
using Jaltavan.Core;

namespace Jaltavan.Functions
{
	#region interface

	public sealed class FunctionCollection : System.Collections.CollectionBase
	{
		public FunctionCollection(Function[] functions)
		{
			this.AddRange(functions);
		}

		public FunctionCollection() { }

		public Function this[int index]
		{
			get
			{
				return (Function)List[index];
			}
			set
			{
				List[index] = value;
			}
		}

		public void SetRange(int range)
		{
			if (range <= 0)
				return;

			int c = Count;

			// Growth appends the same last element again. For example, with Count 2 and range 5,
			// this[1] is added three times, giving five entries.
			if (range > Count)
			{
				for (int i = 0; i < range - c; i++)
					this.Add(this[c - 1]);
			}
			else
			{
				// Shrinking drops entries from the end until Count equals range, so the leading
				// functions are kept.
				while (range - Count != 0)
					this.RemoveAt(Count - 1);
			}
		}

		/// <summary>
		/// Add a function to the collection
		/// </summary>
		public int Add(Function value)
		{
			int t = List.Add(value);

			return t;
		}
		/// <summary>
		/// Add range of functions to the collection
		/// </summary>
		public void AddRange(Function[] value)
		{
			if (value != null && value.Length > 0)
				foreach (Function e in value)
					Add(e);
		}

		public bool Contains(Function value)
		{
			return List.Contains(value);
		}

		public void CopyTo(Function[] array, int index)
		{
			List.CopyTo(array, index);
		}

		public int IndexOf(Function value)
		{
			return List.IndexOf(value);
		}

		public void Insert(int index, Function value)
		{
			List.Insert(index, value);
		}

		public void Remove(Function value)
		{
			List.Remove(value);
		}

		public bool IsDifferentiable()
		{
			// This returns false on the first entry that is not a DifferentiableFunction. An empty
			// collection returns true.
			foreach (object o in List)
				if (!(o is Functions.DifferentiableFunction))
					return false;

			return true;
		}
	}

	#endregion
}
