/*
 * Base for typed accessors that get and set an object by Id, with helpers that resolve lists of
 * references into the objects they point to.
 */
using System.Collections.Generic;
using OBDALIA.Data;
using TC.Data;

namespace JsonFx.Data {
	
	
	public abstract class ObjectAccessor<T> where T: class, IIdReferenceable {
		public abstract string Id { get; }

		public abstract T Get();

		public abstract void Set(T obj);
		
		public static T[] Dereference<R>(List<R> list) where R: ObjectReference<T> {
			return Dereference(list.ToArray());
		}

		/// <summary>
		/// References whose Get returns null are dropped, so the result can be shorter than the
		/// input.
		/// </summary>
		public static T[] Dereference<R>(R[] list) where R: ObjectReference<T> {
			var results = new List<T>();
			foreach (ObjectReference<T> r in list)
			{
				var o = r.Get ();
				if (o != null)
				{
					results.Add (o);
				}
			}

			return results.ToArray();
		}
	}
}
