/*
 * Binds the generic achievement service to the shared Account type.
 */
using OBDALIA.Renrevel.Account;

public class AchievementService : AchievementService<Account> {}
