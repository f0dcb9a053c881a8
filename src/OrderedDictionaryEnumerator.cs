/*
 * Adapts a generic enumerator over string-keyed JsonData pairs to the non-generic
 * IDictionaryEnumerator interface. MoveNext and Reset are passed straight to the wrapped
 * enumerator, and every entry is rebuilt from that enumerator's current pair.
 */
using System.Collections.Generic;
using System.Collections;

internal class OrderedDictionaryEnumerator : IDictionaryEnumerator
{
	IEnumerator<KeyValuePair<string,JsonData>> list_enumerator;

	public OrderedDictionaryEnumerator (IEnumerator<KeyValuePair<string,JsonData>> enumerator)
	{
		list_enumerator = enumerator;
	}

	public object Current {
		// Each read boxes a new DictionaryEntry.
		get { return Entry; }
	}

	public DictionaryEntry Entry {
		get {
			 KeyValuePair<string,JsonData> curr = list_enumerator.Current;
			 return new DictionaryEntry (curr.Key, curr.Value);
		}
	}

	public object Key {
		get { return list_enumerator.Current.Key; }
	}

	public object Value {
		get { return list_enumerator.Current.Value; }
	}

	public bool MoveNext ()
	{
		return list_enumerator.MoveNext ();
	}

	public void Reset ()
	{
		list_enumerator.Reset ();
	}
}
