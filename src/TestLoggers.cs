/// <summary>
/// Two single-method logging contracts, each taking a message string.
/// </summary>
public interface ITestLogger
{
    void Log(string msg);
}

public interface ITestLogger2
{
    void Log2(string msg);
}
