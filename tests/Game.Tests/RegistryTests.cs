/*
 * Tests the object registry through its public calls: binding to singletons, instances and named
 * partitions, looking those up, injecting marked fields and a marked constructor, and rebuilding a
 * game-object singleton after it is destroyed.
 */
using System;
using OBDALIA.ObjectRegistry;
using UnityEngine;
using Xunit;

public class RegistryTests : EngineTest
{
    public interface IGreeter { string Greet(); }
    public interface IGreeter<T> { }
    /// <summary>
    /// Because this inherits IGreeter&lt;int&gt;, the test expects the IRichGreeter binding alone
    /// to make IGreeter&lt;int&gt; findable.
    /// </summary>
    public interface IRichGreeter : IGreeter, IGreeter<int> { }
    public class Greeter : IRichGreeter { public string Greet() => "hi"; }
    public class LoudGreeter : IGreeter { public string Greet() => "HI"; }
    public interface INeverBound { }

    public class Client : IObjectRegistryClient
    {
        [ObjectRegistryDependency] public IGreeter Greeter;
        /// <summary>
        /// The field is private and read through Loud, so the test checks that injection also fills
        /// non-public fields in the named partition.
        /// </summary>
        [ObjectRegistryDependency("loud")] IGreeter _loud;
        public IGreeter Loud => _loud;
    }

    public class Constructed
    {
        public IGreeter Greeter;
        /// <summary>
        /// The partition named here applies to the constructor's parameter, so CreateObjectInstance
        /// should pass the LoudGreeter.
        /// </summary>
        [ObjectRegistryDependency("loud")] public Constructed(IGreeter greeter) { Greeter = greeter; }
    }

    public interface ICounter { }
    public class Counter : MonoBehaviour, ICounter { }

    [Fact]
    public void BindsDefaultAndPartitionsAndInjectsFieldsAndConstructors()
    {
        Registry.Bind<IRichGreeter>().ToSingletonObject<Greeter>();
        Registry.Bind<IGreeter>().ToSingletonObject<Greeter>();
        Registry.Bind<IGreeter>("loud").ToInstance(new LoudGreeter());

        // Two finds returning the same reference show the singleton is built once.
        Assert.Same(Registry.Find<IGreeter>(), Registry.Find<IGreeter>());
        Assert.NotNull(Registry.Find<IGreeter<int>>());
        Assert.Equal("HI", Registry.Find<IGreeter>("loud").Greet());

        var client = new Client();
        client.InjectObjectRegistryDependencies();
        Assert.Equal("hi", client.Greeter.Greet());
        Assert.Equal("HI", client.Loud.Greet());

        Assert.Equal("HI", Registry.CreateObjectInstance<Constructed>().Greeter.Greet());
    }

    [Fact]
    public void FindThrowsWhenNothingOrNoPartitionIsBound()
    {
        Assert.Throws<Exception>(() => Registry.Find<INeverBound>());
        Registry.Bind<IGreeter>().ToSingletonObject<Greeter>();
        Assert.Throws<Exception>(() => Registry.Find<IGreeter>("nowhere"));
    }

    [Fact]
    public void GameObjectSingletonsLiveUnderTheRootAndComeBackAfterADestroy()
    {
        Registry.Bind<ICounter>().ToSingletonGameObject<Counter>();
        var first = (Counter)Registry.Find<ICounter>();
        Assert.Same(Registry.Root.transform, first.transform.parent);

        UnityEngine.Object.Destroy(first.gameObject);
        // Unity destroys objects only at frame end, so the tick is needed before the next find.
        Engine.Tick(0.1f);
        var second = (Counter)Registry.Find<ICounter>();
        Assert.NotSame(first, second);
        // Unity's overloaded != reports destroyed objects as null, so this confirms the new
        // Counter is alive.
        Assert.True(second != null);
    }
}
