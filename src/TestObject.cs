/*
 * Test type that takes an ITestLogger in a registry-marked constructor and writes Log2 messages as
 * Unity warnings.
 */
using OBDALIA.ObjectRegistry;
using UnityEngine;

public interface ITestLogger2 {

        void Log2(string msg);

}

public class TestObject : ITestLogger2
{
    [ObjectRegistryDependency]
    public TestObject(ITestLogger logger)
    {
    }

    public void Log2(string msg)
    {
        Debug.LogWarning(msg);
    }
}
