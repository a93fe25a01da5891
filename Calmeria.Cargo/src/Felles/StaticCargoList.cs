/*
 * Holds a list of persistable items that is filled once by the constructor and is read-only
 * afterwards, and sums up the items' flags.
 */
using Calmeria.Cargo.Felles;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Calmeria.Cargo.Felles
{
	[Serializable]
	public class StaticCargoList<TValue> : IEnumerable<TValue> where TValue : IPersistable
	{
		/// <summary>
		/// Scans every item on each read: true at the first changed item, false for an empty list.
		/// </summary>
		public bool IsChanged
		{
			get
			{
				foreach (var item in _list)
				{
					if (item.IsChanged) return true;
				}
				return false;
			}
		}

		readonly List<TValue> _list = new List<TValue>();

		public StaticCargoList(IEnumerable<TValue> list)
		{
			// Starts true and turns false at the first item that is not new, so empty input stays
			// new.
			IsNew = true;
			foreach (var item in list)
			{
				Add(item);
				if (!item.IsNew)
					IsNew = false;
			}
		}

		private void Add(TValue cargo)
		{
			_list.Add(cargo);
		}

		public TValue this[int index] { get { return _list[index]; } }

		public IEnumerator<TValue> GetEnumerator()
		{
			return _list.GetEnumerator();
		}

		public int Count { get { return _list.Count; } }

		public bool IsNew { get; set; }

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Runs the constructor again over this list, so IsNew is worked out from the items and
		/// ignores any value set on this instance.
		/// </summary>
		public StaticCargoList<TValue> Copy()
		{
			return new StaticCargoList<TValue>(this);
		}
	}
}
