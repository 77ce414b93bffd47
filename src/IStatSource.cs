/// <summary>
/// Marks an object that reports game stats through IncrementStat.
/// </summary>
public interface IStatSource
{
}
