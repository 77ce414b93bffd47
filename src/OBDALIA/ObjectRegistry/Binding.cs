/*
 * Binding<I> hands out an instance of I, and Binding<I,T> gets that instance from its
 * ObjectProvider<T>, then casts it up to I.
 */
using UnityEngine;

namespace OBDALIA.ObjectRegistry
{
	public abstract class Binding<I>
	{
		public abstract I Get();
	}

	public class Binding<I,T> : Binding<I> where T : class, I where I : class
	{
		private ObjectProvider<T> _provider;

		public Binding(ObjectProvider<T> provider)
		{
			_provider = provider;
		}
		
		public override I Get()
		{
			return (I) _provider.Get();
		}
	}
}
