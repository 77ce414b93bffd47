using UnityEngine;

namespace OBDALIA.ObjectRegistry
{
	public abstract class ObjectProvider<T> where T : class
	{
		public abstract T Get();
	}

	/* Simply wraps an existing instance */
	class InstanceProvider<T> : ObjectProvider<T> where T : class
	{
		/// <summary>
		/// Always returns the object it was given and never creates one.
		/// </summary>
		T _instance;

		public InstanceProvider(T instance)
		{
			_instance = instance;
		}
		
		public override T Get()		
		{
			return _instance;
		}
	}

	/* Gets a C# class instance that is retained for future requests */
	class SingletonObjectProvider<T> : ObjectProvider<T> where T : class
	{
		T _instance;

		/// <summary>
		/// immediateLoad creates the instance here instead of on the first Get.
		/// </summary>
		public SingletonObjectProvider(bool immediateLoad=false)
		{
			if (immediateLoad) Get();
		}
		
		public override T Get()
		{
			if (_instance == null) {
				_instance = Registry.CreateObjectInstance<T>();
			}
			return _instance;
		}
	}

	/* Gets a C# class instance that is created on every request */
	class TransientObjectProvider<T> : ObjectProvider<T> where T : class
	{
		/// <summary>
		/// A new instance on every call, with nothing retained.
		/// </summary>
		public override T Get()
		{
			return Registry.CreateObjectInstance<T>();
		}
	}		

	/* Gets a MonoBehaviour instance that is a child of the Registry GameObject, 
	 * and retained for future requests */
	class SingletonGameObjectProvider<T> : ObjectProvider<T> where T : Component
	{
		T _instance;

		public SingletonGameObjectProvider(bool immediateLoad=false)
		{
			if (immediateLoad) Get();
		}

		public override T Get()
		{
			// Because T is a Component, == uses Unity's comparison. A destroyed instance counts as
			// null, so a new one is created under Registry.Root.
			if (_instance == null) {
				OBDALIA.Utils.Logger.Log(string.Format("Creating instance of {0}", typeof(T).Name));
				_instance = Registry.CreateGameObjectInstance<T>(Registry.Root);
			}
			return _instance;
		}
	}

	/* Gets a MonoBehaviour instance that is not a child of any GameObject,
	 * and is created on every request */
	class TransientGameObjectProvider<T> : ObjectProvider<T> where T : Component
	{
		public override T Get()
		{
			// With no parent, the caller owns the object's lifetime.
			return Registry.CreateGameObjectInstance<T>(null);
		}
	}

	/* Gets a MonoBehaviour instance from the prefab, as a child of the Registry GameObject
	 * and retained for future requests*/
	abstract class PrefabProvider<T> : ObjectProvider<T> where T : Component
	{
		protected GameObject _prefab;
		protected PrefabProvider(GameObject prefab)
		{
			_prefab = prefab;
		}
	}

	class SingletonPrefabProvider<T> : PrefabProvider<T> where T : Component
	{
		T _instance;

		public SingletonPrefabProvider(GameObject prefab, bool immediateLoad=false) : base(prefab)
		{
			if (immediateLoad) Get();
		}
		
		public override T Get()
		{
			// As with the other component singleton, a destroyed instance is rebuilt from the
			// prefab.
			if (_instance == null) {
				_instance = Registry.CreatePrefabInstance<T>(_prefab, Registry.Root);
			}
			return _instance;
		}
	}

	/* Gets a MonoBehaviour instance from the prefab, without a parent GameObject, and
	 * created on every request*/
	class TransientPrefabProvider<T> : PrefabProvider<T> where T : Component
	{
		public TransientPrefabProvider(GameObject prefab) : base (prefab)
		{
		}
		
		public override T Get()
		{
			return Registry.CreatePrefabInstance<T>(_prefab, null);
		}
	}		
}
