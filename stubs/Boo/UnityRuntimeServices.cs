// Stand-in for UnityScript's UnityScript.Lang.UnityRuntimeServices: the helpers that UnityScript's
// for-in loops compile to (get an enumerator of any collection; write a changed loop value back).
using System.Collections;

namespace UnityScript.Lang
{
	public static class UnityRuntimeServices
	{
		// Walks any collection; nothing is walked for null.
		public static IEnumerator GetEnumerator(object collection)
		{
			if (collection == null)
				return new object[0].GetEnumerator();
			if (collection is IList)
				return new ListEnumerator((IList)collection);
			return ((IEnumerable)collection).GetEnumerator();
		}

		// Writes the loop value back into the list being walked; entries of other collections
		// (e.g. a dictionary's pairs) can't be replaced and stay as they are.
		public static void Update(IEnumerator enumerator, object value)
		{
			ListEnumerator e = enumerator as ListEnumerator;
			if (e != null)
				e.list[e.index] = value;
		}

		private class ListEnumerator : IEnumerator
		{
			public IList list;
			public int index = -1;

			public ListEnumerator(IList list)
			{
				this.list = list;
			}

			public object Current { get { return list[index]; } }

			public bool MoveNext()
			{
				return ++index < list.Count;
			}

			public void Reset()
			{
				index = -1;
			}
		}
	}
}
