/// <summary>
/// Holds a system and a value string, both fixed by the constructor.
/// </summary>
public abstract class ViewEnum
{
    public ViewEnum(string system, string value)
    {
        this.System = system;
        this.Value = value;
    }
    
    public string System { get; private set; }
    public string Value { get; private set; }
}
