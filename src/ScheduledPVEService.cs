/// <summary>
/// Binds the generic scheduled PVE service and its interface to the Account type.
/// </summary>
public class ScheduledPVEService : ScheduledPVEService<Account>, IScheduledPVEService
{
}

public interface IScheduledPVEService : IScheduledPVEService<Account>
{
	
}
