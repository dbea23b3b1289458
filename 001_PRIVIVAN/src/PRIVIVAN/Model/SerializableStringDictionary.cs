using System;
using System.Collections.Generic;
using System.Reflection;

namespace PRIVIVAN.Model {
	/// <summary>
	/// A dictionary keyed by string that XmlSerializer can write and read, through
	/// SerializableDictionary's item/key/value form. Null values are kept (written as nil).
	/// </summary>
	public class SerializableStringDictionary<T> : SerializableDictionary<string, T> {
		public SerializableStringDictionary() { }

		/// <summary>
		/// Copies every entry. A value whose type has a copy constructor (T(T)) is copied through
		/// it, so changing the copy leaves the source untouched; other values are shared.
		/// </summary>
		public SerializableStringDictionary(IDictionary<string, T> copyfrom) {
			ConstructorInfo copyctor = typeof(T).GetConstructor(new Type[] { typeof(T) });
			foreach (KeyValuePair<string, T> kv in copyfrom) {
				if (copyctor != null && kv.Value != null) {
					Add(kv.Key, (T)copyctor.Invoke(new object[] { kv.Value }));
				} else {
					Add(kv.Key, kv.Value);
				}
			}
		}
	}
}
