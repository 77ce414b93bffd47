/*
 * MonoBehaviour that implements ITestLogger by passing messages to Unity's Debug.Log.
 */
using OBDALIA.ObjectRegistry;
using UnityEngine;

public interface ITestLogger {

    void Log(string msg);

}

public class RegistryTestService : MonoBehaviour, ITestLogger
{
    public void Log(string msg)
    {
        Debug.Log(msg);    
    }
}
