using OBDALIA.ObjectRegistry;
using UnityEngine;
using System;
using System.Reflection;
using System.Collections.Generic;
using OBDALIA.AppConfig;
using OBDALIA.Utils;
using Logger = OBDALIA.Utils.Logger;

namespace OBDALIA.ObjectRegistry {
	/// <summary>
	/// Static registry keyed by interface type; each interface holds one default binding plus named
	/// partition bindings, and lookups throw rather than return null when nothing is bound.
	/// </summary>
	public static class Registry {
		#region Members

		// base name of initializers
		private const string ROOT_NAME = "Registry Root";
		private const string INITIALIZERS_NAME = "Initializers";

		// root name of registry objects
		private static GameObject _root;
		public static GameObject Root {
			get  {
				// Unity overloads == so a destroyed root also reads as null here, which lets
				// ResetRoot be followed by a fresh lookup or creation.
				if (_root == null) {
					_root = GameObject.Find(ROOT_NAME);

					if (_root == null) {
						_root = new GameObject(ROOT_NAME);
						// The root survives scene loads so bindings made by initializers stay
						// alive for the whole session.
						GameObject.DontDestroyOnLoad(_root);
					}
				}

				return _root;
			}
		}

		#endregion
		#region Initialization

		// attempt to find existing registry handlers
		static Registry() {
			Logger.Log("Initializing Registry...");

			// cache generic find method
			_genericFindMethod = typeof(Registry).GetMethod("Find", new Type[] { typeof(string) });

			// recreate all objects other than start from scratch
			RefreshBindings();
		}

		// reset to a clean state
		public static void ResetRoot() {
			// release all resources if needed
			if (_root != null) {
				Logger.Log("Resetting Registry Root");
				// Destroy is deferred to the end of the frame, so the old object is deactivated
				// and forgotten to keep Root from returning it until then.
				_root.SetActive(false);
				GameObject.Destroy(_root);
				_root = null;
			}
		}

		// refresh state on already existing singletons, and fully reinstantiate initialized objects
		public static void RefreshBindings() {
			Logger.Log("Refreshing Registry Bindings");

			// create initializers root object
			GameObject initializers = new GameObject(INITIALIZERS_NAME);
			Transform initializersTransform = initializers.transform;
			initializersTransform.SetParent(Root.transform, false);

			// fetch settings
			RegistrySettings settings = RegistrySettings.Instance;

			// instantiate initializers
			foreach (var initializerPrefab in settings.Initializers) {
				// Empty slots in the settings list are skipped instead of failing the whole
				// launch.
				if (initializerPrefab != null) {
					Logger.Log("Starting initializer: " + initializerPrefab.name);

					// create initializer instance
					GameObject initializerInstance = GameObject.Instantiate<GameObject>(initializerPrefab);
					initializerInstance.transform.SetParent(initializersTransform, false);
				}
			}
		}

		#endregion
		#region Binding

		// used to bind a provider to an interface
		private static void BindProvider<I, T>(ObjectProvider<T> provider, string partitionName) where I : class where T : class, I  {
			Type interfaceType = typeof(I);
			Type targetType = typeof(T);

			Logger.Log(string.Format("Binding interface {0} to type {1}", interfaceType.Name, targetType.Name));
			// A second binding for the same interface and partition replaces the first with only a
			// warning.
			RegistryEntry<I>.Add(new Binding<I, T>(provider), partitionName);
		}

		#endregion
		#region Find

		// retrieve the appropriate object
		public static I Find<I>(string partitionName = null) where I : class {
			return RegistryEntry<I>.Find(partitionName).Get();
		}

		// used for generic type lookup
		private static MethodInfo _genericFindMethod;
		private static Dictionary<Type, MethodInfo> _findMethods = new Dictionary<Type, MethodInfo>();

		// retrieve the appropriate object using type as a pass through
		public static object Find(Type targetType, string partitionName = null) {
			// fetch generic find method for target type
			var findMethod = GetFindMethod(targetType);

			// invoke static generic find with target type's parameter
			return findMethod.Invoke(null, new object[] { partitionName });
		}

		// start binding an interface, optionally to a named partition
		public static Binder<I> Bind<I>(string partitionName = null) where I : class {
			return new Binder<I>(partitionName);
		}

		// fetch a generic find method from target type
		private static MethodInfo GetFindMethod(Type targetType) {
			// if the find method cache fails
			if (!_findMethods.ContainsKey(targetType)) {
				// create a new find method for the given type
				_findMethods[targetType] = CreateFindMethod(targetType);
			}

			// return found or created find method
			return _findMethods[targetType];
		}

		// create a cachable generic find method
		private static MethodInfo CreateFindMethod(Type targetType) {
			return _genericFindMethod.MakeGenericMethod(new Type[] { targetType });
		}

		#endregion
		#region DI

		// used to inject dependencies into an object
		public static void InjectDependencies(object obj) {
			// reflect on the type of the object
			var objType = obj.GetType();

			// check all writable properties for dependency requirements
			var properties = objType.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
			foreach (var property in properties) {
				// only handle writable properties
				if (property.CanWrite) {
					// attempt to get attributes of type Dependency for the property
					var propertyAttributes = property.GetCustomAttributes(typeof(ObjectRegistryDependencyAttribute), true);
					foreach (ObjectRegistryDependencyAttribute propertyAttribute in propertyAttributes) {
						// if there's already a value stored
						if (property.GetValue(obj, null) != null) {
							break;
						}

						// find the required dependency
						var dependency = Find(property.PropertyType, propertyAttribute.PartitionName);
						if (dependency == null) {
							throw new Exception("Unable to fulfill dependency on property: " + objType.Name + "." + property.Name);
						}

						// set the dependency on the property
						property.SetValue(obj, dependency, null);

						break;
					}
				}
			}

			// check all fields for dependency requirements
			var fields = objType.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
			foreach (var field in fields) {
				// only handle non-read, non-constant fields
				if (!field.IsLiteral && !field.IsInitOnly) {
					// attempt to get attributes of type Dependency for the field
					var fieldAttributes = field.GetCustomAttributes(typeof(ObjectRegistryDependencyAttribute), true);
					foreach (ObjectRegistryDependencyAttribute fieldAttribute in fieldAttributes) {
						// if there's already a value stored
						if (field.GetValue(obj) != null) {
							break;
						}

						// find the required dependency
						var dependency = Find(field.FieldType, fieldAttribute.PartitionName);
						if (dependency == null) {
							throw new Exception("Unable to fulfill dependency on field: " + objType.Name + "." + field.Name);
						}

						// set the dependency on the field
						field.SetValue(obj, dependency);

						break;
					}
				}
			}
		}

		// retrieve any found wait for initialization dependency objects
		public static T[] GetInitializationDependencies<T>(object obj) where T : class {
			var initializationDependencies = new List<T>();

			// reflect on the type of the object
			var objType = obj.GetType();

			// check all writable properties for wait for initialization dependency requirements
			var properties = objType.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
			foreach (var property in properties) {
				// only handle writable properties
				if (property.CanWrite) {
					// attempt to get attributes of type Dependency for the property
					var propertyAttributes = property.GetCustomAttributes(typeof(ObjectRegistryDependencyAttribute), true);
					foreach (ObjectRegistryDependencyAttribute propertyAttribute in propertyAttributes) {
						// only handle properties requiring a wait for initialization
						if (!propertyAttribute.WaitForInitialization) {
							continue;
						}

						// attempt to store the value on the property
						object initializationDependency = property.GetValue(obj, null);
						// Values that are null or not of type T are dropped silently rather than
						// reported.
						if (initializationDependency != null && initializationDependency is T) {
							initializationDependencies.Add((T)initializationDependency);
						}
						break;
					}
				}
			}

			// check all fields for wait for initialization dependency requirements
			var fields = objType.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
			foreach (var field in fields) {
				// only handle non-read, non-constant fields
				if (!field.IsLiteral && !field.IsInitOnly) {
					// attempt to get attributes of type Dependency for the field
					var fieldAttributes = field.GetCustomAttributes(typeof(ObjectRegistryDependencyAttribute), true);
					foreach (ObjectRegistryDependencyAttribute fieldAttribute in fieldAttributes) {
						// only handle fields requiring a wait for initialization
						if (!fieldAttribute.WaitForInitialization) {
							continue;
						}

						// attempt to store the value on the field
						object initializationDependency = field.GetValue(obj);
						if (initializationDependency != null && initializationDependency is T) {
							initializationDependencies.Add((T)initializationDependency);
						}
						break;
					}
				}
			}

			return initializationDependencies.ToArray();
		}

		#endregion
		#region Instantiation

		// instantiate an object and dependency inject it from our post construction dependency attributes
		public static T CreateObjectInstance<T>() where T : class {
			// reflect type of target
			var targetType = typeof(T);

			// attempt to get a constructor with an attributes
			T instance = null;
			// Only the first constructor carrying the attribute is used; others are ignored.
			var constructors = targetType.GetConstructors( BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
			foreach (var constructor in constructors) {

				// search for dependency on constructor
				var constructorAttributes = constructor.GetCustomAttributes(typeof(ObjectRegistryDependencyAttribute), true);
				foreach (ObjectRegistryDependencyAttribute constructorAttribute in constructorAttributes) {

					// collect partition name
					string partitionName = constructorAttribute.PartitionName;

					// collect dependencies
					var parameters = constructor.GetParameters();
					var dependencies = new object[parameters.Length];
					for (var i = 0; i < parameters.Length; i++) {
						var parameter = parameters[i];
						object dependency = null;

						// check for parameter specific partition name
						var parameterAttributes = parameter.GetCustomAttributes(typeof(ObjectRegistryDependencyAttribute), true);
						foreach (ObjectRegistryDependencyAttribute parameterAttribute in parameterAttributes) {
							string parameterPartitionName;
							// A partition on the constructor attribute overrides any partition
							// given on a parameter.
							if (!String.IsNullOrEmpty(partitionName)) {
								parameterPartitionName = partitionName;
							} else {
								parameterPartitionName = parameterAttribute.PartitionName;
							}

							dependency = Find(parameter.ParameterType, parameterPartitionName);
							if (dependency == null) {
								throw new Exception("Unable to fulfill constructor dependency for type: " + targetType.Name);
							}

							break;
						}

						// Parameters without their own attribute are resolved from the
						// constructor's partition, or the default binding when it is empty.
						if (dependency == null) {
							dependency = Find(parameter.ParameterType, partitionName);
							if (dependency == null) {
								throw new Exception("Unable to fulfill constructor dependency for type: " + targetType.Name);
							}
						}

						dependencies[i] = dependency;
					}

					instance = (T)constructor.Invoke(dependencies);
					break;
				}

			}

			// default to the empty constructor if exists
			if (instance == null) {
				// Only a public parameterless constructor is found here, unlike the attributed
				// search, which includes non-public ones.
				var defaultConstructor = targetType.GetConstructor(Type.EmptyTypes);
				if (defaultConstructor == null) {
					throw new Exception("No default constructor found for type: " + targetType.Name);
				}

				instance = (T)defaultConstructor.Invoke(new object[] { });
			}

			// dependency inject the instance
			InjectDependencies(instance);

			// return the created instance
			return instance;
		}

		// instantiate a game object component and dependency inject it
		public static T CreateGameObjectInstance<T>(GameObject parent = null) where T : Component {
			// create game object instance
			GameObject instance = new GameObject(typeof(T).Name);
			if (parent != null) {
				// The parent is set after creation, so the object is created at the world origin
				// first.
				instance.transform.SetParent(parent.transform);
			}

			// create component on the game object
			T component = instance.AddComponent<T>();

			// dependency inject the instance
			InjectDependencies(component);

			// return the created instance
			return component;

		}

		// instaniate a prefab component and dependency inject it
		public static T CreatePrefabInstance<T>(GameObject prefab, GameObject parent = null) where T : Component {
			// instantiate the prefab
			GameObject instance = GameObject.Instantiate<GameObject>(prefab);
			instance.name = prefab.name;
			if (parent != null) {
				instance.transform.SetParent(parent.transform);
			}

			// inject all components in the hierarchy of the prefab
			Component[] components = instance.GetComponentsInChildren(typeof(Component), true);
			foreach (Component component in components) {
				InjectDependencies(component);
			}

			// retrieve component instance from new instance
			return instance.GetComponent<T>();
		}

		#endregion

		// base class for an entry in the registry
		// provides a place to store bindings based upon an interface
		private static class RegistryEntry<I> where I : class {
			#region Members

			// store singular default binding
			private static Binding<I> _defaultBinding;

			// store a binding to partition name
			private static Dictionary<string, Binding<I>> _partitionBindings = new Dictionary<string, Binding<I>>();

			#endregion
			#region Binding

			// fetch a default binding for the interface
			public static Binding<I> Find(string partitionName = null) {
				// An empty partition name falls back to the default binding, and an unknown named
				// partition throws instead of falling back.
				var binding = _defaultBinding;
				if (!String.IsNullOrEmpty(partitionName)) {
					if (_partitionBindings.ContainsKey(partitionName)) {
						binding = _partitionBindings[partitionName];
					} else {
						throw new Exception("No partition found for name: " + partitionName);
					}
				}

				if (binding == null) {
					throw new Exception("No binding found for type: " + typeof(I).Name);
				}

				return binding;
			}

			// add a binding to the entry
			public static void Add(Binding<I> binding, string partitionName) {
				// if no partition, use default value
				if (String.IsNullOrEmpty(partitionName)) {
					if (_defaultBinding != null) {
						Logger.LogWarning("Default binding already exists for type: " + typeof(I).Name);
					}
					_defaultBinding = binding;
				}

				// use partition mapping for partitioned bindings
				else {
					if (_partitionBindings.ContainsKey(partitionName)) {
						Logger.LogWarning(string.Format("Partition binding already exists for type: {0} and partition: {1}", typeof(I).Name, partitionName));
					} 
					_partitionBindings[partitionName] = binding;
				}
			}

			#endregion
		}

		// used to bind a binding to a type
		public class Binder<I> where I : class {
			#region Members
			private string _partitionName;

			#endregion
			#region Binding     
			// base constructor
			public Binder(string partitionName = null) {
				_partitionName = partitionName;
			}

			// bind an arbitrary provider for our target type
			private void Bind<T>(ObjectProvider<T> provider) where T : class, I {
				Type interfaceType = typeof(I);
				Type targetType = typeof(T);
				Type registryType = typeof(Registry);
				// BindProvider is private, so it is looked up by reflection to close it over
				// interface types known only at runtime.
				MethodInfo bindProviderMethod = registryType.GetMethod("BindProvider", BindingFlags.Static | BindingFlags.NonPublic);

				// bind on all inherited generic interfaces
				var interfaceTypes = interfaceType.GetInterfaces();
				foreach (var interfaceTypeInherited in interfaceTypes) {
					// Only generic inherited interfaces also get bound to the same provider;
					// non-generic ones must be bound explicitly.
					if (!interfaceTypeInherited.IsGenericType) {
						continue;
					}

					Type[] bindingTypes = { interfaceTypeInherited, targetType };
					MethodInfo bindingMethod = bindProviderMethod.MakeGenericMethod(bindingTypes);
					object[] parameters = { provider, _partitionName };
					bindingMethod.Invoke(null, parameters);
				}

				// The requested interface is bound last, after its inherited generic interfaces
				// share the same provider.
				Registry.BindProvider<I, T>(provider, _partitionName);
			}

			// create an instance singleton for our target type
			public void ToInstance<T>(T instance) where T : class, I {
				var provider = new InstanceProvider<T>(instance);
				Bind<T>(provider);
			}

			// create an object lazy singleton for the target type
			public void ToSingletonObject<T>(bool immediateLoad = false) where T : class, I {
				var provider = new SingletonObjectProvider<T>(immediateLoad);
				Bind<T>(provider);
			}

			// create a prefab lazy singleton for the target type
			public void ToSingletonPrefab<T>(GameObject prefab, bool immediateLoad = false) where T : Component, I {
				var provider = new SingletonPrefabProvider<T>(prefab, immediateLoad);
				Bind<T>(provider);
			}

			// create a new game object component lazy singleton for the target type
			public void ToSingletonGameObject<T>(bool immediateLoad = false) where T : Component, I {
				var provider = new SingletonGameObjectProvider<T>(immediateLoad);
				Bind<T>(provider);
			}

			// create a new object instance object per request
			public void ToTransientObject<T>() where T : class, I, new() {
				var provider = new TransientObjectProvider<T>();
				Bind<T>(provider);
			}

			// create a new instance object prefab per request
			public void ToTransientPrefab<T>(GameObject prefab) where T : Component, I {
				var provider = new TransientPrefabProvider<T>(prefab);
				Bind<T>(provider);
			}

			// create a new component per request
			public void ToTransientGameObject<T>() where T : Component, I {
				var provider = new TransientGameObjectProvider<T>();
				Bind<T>(provider);
			}

			#endregion
		}
	}
}
