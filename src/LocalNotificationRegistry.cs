/*
 * Schedules and cancels local notifications through AndroidLocalNotificationManager. It also keeps
 * a log in LocalStorage of when typed notifications are due, so GetSentNotifications can report
 * which ones have passed. The NotificationType overloads of AddNotification and CancelNotification
 * update both the platform and the log. The int overloads touch only the platform, so schedules
 * made by id, such as the new-user, recapture, daily and daily-challenge ones, are never logged.
 * The log maps each type's ToString() to due-time ticks; it is cached in _pendingNotifications and
 * loaded lazily by GetPendingNotifs.
 */
using System;
using System.Collections.Generic;
using TC;
using TC.Data;
using OBDALIA.NBAEngine.Models;
using OBDALIA.Utils;

public class LocalNotificationRegistry
{
	/// <summary>
	/// A closed set of instances whose int keys, 0 through 15 with no repeats, double as
	/// notification ids. The private constructor keeps the set limited to the fields below.
	/// </summary>
	public class NotificationType : IntegerEnum
	{
		private NotificationType(int key, string name) : base(key, name) { }

        public static readonly NotificationType NONE = new NotificationType(0, "NONE");
        public static readonly NotificationType D1 = new NotificationType(1, "D1");
        public static readonly NotificationType D2 = new NotificationType(2, "D2");
        public static readonly NotificationType D3 = new NotificationType(3, "D3");
        public static readonly NotificationType D4 = new NotificationType(4, "D4");
        public static readonly NotificationType D5 = new NotificationType(5, "D5");
        public static readonly NotificationType D6 = new NotificationType(6, "D6");
        public static readonly NotificationType D7 = new NotificationType(7, "D7");
        public static readonly NotificationType D2_RE = new NotificationType(8, "D2_RE");
        public static readonly NotificationType D4_RE = new NotificationType(9, "D4_RE");
        public static readonly NotificationType D7_RE = new NotificationType(10, "D7_RE");
        public static readonly NotificationType Daily = new NotificationType(11, "Daily");
        public static readonly NotificationType BiWeekly = new NotificationType(12, "BiWeekly");
        public static readonly NotificationType OPT1_RE = new NotificationType(13, "OPT1_RE");
        public static readonly NotificationType OPT2_RE = new NotificationType(14, "OPT2_RE");
        public static readonly NotificationType OPT3_RE = new NotificationType(15, "OPT3_RE");

        [JsonFx.Json.JsonFactoryMethod]
		public static NotificationType FindByKey(int key) { return IntegerEnum.FindByKey<NotificationType>(key); }

		public static NotificationType[] Values { get { return GenericEnum<int>.GetEnumValues<NotificationType>(); } }
	}
	
	public enum LocalNotifications
	{
		NONE = 0
	}

    private const string TITLE = "NBA Breakaway";
    private const string LOG_KEY = "LocalNotificationLogKey";
    private static Dictionary<string, long> _pendingNotifications;

	/// <summary>
	/// Schedules D1 through D5 at one to five days from now. Each call first cancels any pending
	/// notification with the same id, so calling this again restarts the sequence instead of
	/// stacking duplicates.
	/// </summary>
	public static void ScheduleNewUserDailies() 
	{
        // 1 day trigger
        AddNotification(NotificationType.D1.Key, TITLE, "Your team is ready to play!", DateTime.UtcNow.AddDays(1), true);
        // 2 day trigger
        AddNotification(NotificationType.D2.Key, TITLE, "Time to hit the court!", DateTime.UtcNow.AddDays(2), true);
        // 3 day trigger
        AddNotification(NotificationType.D3.Key, TITLE, "Start a Season for a chance to win exclusive packs!", DateTime.UtcNow.AddDays(3), true);
        // 4 day trigger
        AddNotification(NotificationType.D4.Key, TITLE, "NBA fans around the world are ready to challenge you!", DateTime.UtcNow.AddDays(4), true);
        // 5 day trigger
        AddNotification(NotificationType.D5.Key, TITLE, "Got what it takes to beat every team in our League Challenge? Find out now and win new cards!", DateTime.UtcNow.AddDays(5), true);
	}

    /// <summary>
    /// Recapture reminders at 2, 4, 7 and 14 days. Each replaces any pending notification with the
    /// same id.
    /// </summary>
    public static void ScheduleRecaptures()
    {
        // recapture 2 day trigger
        AddNotification(NotificationType.D2_RE.Key, TITLE, "Your team needs you back!", DateTime.UtcNow.AddDays(2), true);
        // recapture 4 day trigger
        AddNotification(NotificationType.D4_RE.Key, TITLE, "Get off the bench and back on the court!", DateTime.UtcNow.AddDays(4), true);
        // recapture 7 day trigger
        AddNotification(NotificationType.D7_RE.Key, TITLE, "The season is underway! Get back in the game!", DateTime.UtcNow.AddDays(7), true);

        AddNotification(NotificationType.BiWeekly.Key, TITLE, "Players around the world are waiting to challenge you. Get back in the game now!", DateTime.UtcNow.AddDays(14), true);
    }

    public static void ScheduleDailyChallenge(IDailyChallengeService dailyQuestService)
    {
        // A reminder is wanted only when the service exists, has at least one challenge, and the
        // first challenge is not active.
        bool scheduled = dailyQuestService != null && dailyQuestService.CurrentChallenges.Length > 0
                            && !dailyQuestService.CurrentChallenges[0].IsActive;

        if (scheduled)
        {
            TimeSpan timeLeft = dailyQuestService.CurrentChallenges[0].TimeLeft;
            // The reminder fires one hour before the challenge's time runs out. For example, with
            // 5 hours left it fires in 4 hours. With an hour or less left, the pending reminder is
            // canceled instead.
            if (timeLeft.TotalHours > 1)
            {
                AddNotification(NotificationType.OPT1_RE.Key, TITLE, "Time is running out to complete today's challenges! Get back in the game and claim your rewards!", DateTime.UtcNow.AddHours(timeLeft.TotalHours - 1), true);
            }
            else
            {
                scheduled = false;
            }
        }
        if (!scheduled)
        {
            CancelNotification(NotificationType.OPT1_RE);
        }
    }

    public static void ScheduleLeagueChallenge(ILeagueChallengeService leagueService)
    {
        // Four outcomes are possible. If the challenge is complete or has already ended, the
        // reminder is canceled. If it ends more than five days after server time and the opponent
        // team is found, a reminder is scheduled five days out; for example, ending in 6 days
        // gives a reminder one day before the end. If it ends within five days, nothing changes
        // and any earlier reminder stays. If the team lookup fails, the reminder is canceled.
        bool scheduled = leagueService != null && leagueService.ActiveChallenge != null && !leagueService.ActiveChallenge.IsComplete;

        if (scheduled)
        {
            scheduled = false;
            if (leagueService.ActiveChallenge.EndAt > DateUtils.ServerTime)
            {
                if ((leagueService.ActiveChallenge.EndAt - DateUtils.ServerTime).TotalDays > 5)
                {
                    // The opponent is looked up by abbreviation in DataCache; a null result leaves
                    // scheduled false, so the reminder is canceled below.
                    Team oppTeam = DataCache.Find<Team>(leagueService.ActiveChallenge.NextOpponent.Abbreviation);
                    if (oppTeam != null)
                    {
                        string message = "The " + oppTeam.FullName + " are ready to see what you've got in this week's League Challenge. Beat them and the rest of the league for card packs!";
                        AddNotification(NotificationType.OPT2_RE, TITLE, message, DateTime.UtcNow.AddDays(5), true);
                        scheduled = true;
                    }
                }
                else
                {
                    scheduled = true;
                }
            }
        }

        if (!scheduled)
        {
            CancelNotification(NotificationType.OPT2_RE);
        }
    }

    public static void ScheduleSeasonReminder(ISeasonsService seasonService)
    {
        bool scheduled = seasonService != null && seasonService.ActiveSeason != null && !seasonService.ActiveSeason.SeasonFinished;

        if (scheduled)
        {
            string message = string.Empty;
            // Every mode other than REGULAR_SEASON gets the playoffs text. Either message fires
            // ten days from now.
            if (seasonService.ActiveSeason.Mode == SeasonMode.REGULAR_SEASON)
            {
                message = "Get back in the game and finish the regular season for more rewards!";
            }
            else //Playoffs Message
            {
                message = "The playoffs await you! Dominate and earn unique card packs and other rewards!";
            }

            AddNotification(NotificationType.OPT3_RE, TITLE, message, DateTime.UtcNow.AddDays(10), true);
        }

        if (!scheduled)
        {
            CancelNotification(NotificationType.OPT3_RE);
        }
    }

    /// <summary>
    /// Repeated calls keep pushing the single Daily notification one day further out, because each
    /// call replaces the pending one.
    /// </summary>
    public static void ScheduleDaily()
    {
        AddNotification(NotificationType.Daily.Key, TITLE, "Your team is ready to play!", DateTime.UtcNow.AddDays(1), true);
    }

    /// <summary>
    /// With replace, the id is canceled before scheduling, leaving at most one pending notification
    /// per id from this path.
    /// </summary>
    public static void AddNotification(int id, string title, string message, DateTime scheduledFor, bool replace)
    {
        if (replace)
        {
            CancelNotification(id);
        }

        AddNotification( id, title, message, scheduledFor );
    }

    /// <summary>
    /// Same scheduling as the int overload, plus a log entry so GetSentNotifications can later
    /// report this type.
    /// </summary>
    public static void AddNotification(NotificationType id, string title, string message, DateTime scheduledFor, bool replace)
    {
        AddNotification(id.Key, title, message, scheduledFor, replace);
        LogNotification(id, scheduledFor);
    }

    /// <summary>
    /// Sorts the log by due time with an insertion sort, then walks it from the earliest entry and
    /// collects every key whose time has passed. It stops at the first entry still in the future.
    /// The collected keys are removed from the log, the log is saved and the keys are returned. For
    /// example, with A due on day 1, B on day 3 and now on day 2, it returns [A] and B stays
    /// pending.
    /// </summary>
    public static List<string> GetSentNotifications()
    {
        List<string> sentNotifications = new List<string>();

        _pendingNotifications = GetPendingNotifs();

        List<KeyValuePair<string, long>> list = new List<KeyValuePair<string, long>>();

        foreach (var kvp in _pendingNotifications)
        {
            if (list.Count == 0)
            {
                list.Add(kvp);
            }
            else
            {
                int insertIndex = list.Count;

                for (int i = 0; i < list.Count; i++)
                {
                    // The comparison is strict, so an entry with equal ticks is placed after the
                    // existing ones and ties keep their enumeration order.
                    if (list[i].Value > kvp.Value)
                    {
                        insertIndex = i;
                        break;
                    }
                }

                if (insertIndex == list.Count)
                {
                    list.Add(kvp);
                }
                else
                {
                    list.Insert(insertIndex, kvp);
                }
            }
        }

        foreach (var item in list)
        {
            // The stored ticks come from UTC times; DateTime comparison uses ticks only, so
            // comparing against UtcNow is consistent even though this value has an unspecified
            // Kind.
            DateTime schedule = new DateTime(item.Value);

            if (DateTime.UtcNow > schedule)
            {
                sentNotifications.Add(item.Key);
            }
            else
            {
                break;
            }
        }

        // Remove the notifications that fired
        foreach (string notif in sentNotifications)
        {
            _pendingNotifications.Remove(notif);
        }

        LocalStorage.Instance.StoreObject(LOG_KEY, _pendingNotifications);

        return sentNotifications;
    }

    private static void LogNotification(NotificationType type, DateTime scheduledFor)
    {
        _pendingNotifications = GetPendingNotifs();

        // Each type has only one entry, and the latest scheduled time overwrites an earlier one.
        if (_pendingNotifications.ContainsKey(type.ToString()))
        {
            _pendingNotifications[type.ToString()] = scheduledFor.Ticks;
        }
        else
        {
            _pendingNotifications.Add(type.ToString(), scheduledFor.Ticks);
        }

        LocalStorage.Instance.StoreObject(LOG_KEY, _pendingNotifications);
    }

    private static Dictionary<string, long> GetPendingNotifs()
    {
        // Storage is read only once; after that the static cache is the source of truth. A missing
        // key, or a stored value that loads as null, starts an empty log.
        if (_pendingNotifications == null)
        {
            if (LocalStorage.Instance.HasKey(LOG_KEY))
            {
                _pendingNotifications = LocalStorage.Instance.LoadObject<Dictionary<string, long>>(LOG_KEY);
            }

            if (_pendingNotifications == null)
            {
                _pendingNotifications = new Dictionary<string, long>();
            }
        }

        return _pendingNotifications;
    }

    private static void AddNotification(int id, string title, string message, DateTime scheduledFor)
    {
        AndroidLocalNotificationManager.Instance.Schedule(id, title, message, scheduledFor);
    }

    public static void CancelNotification(int id)
    {
        AndroidLocalNotificationManager.Instance.Cancel(id);
    }

    public static void CancelNotification(NotificationType notificationType)
    {
        CancelNotification(notificationType.Key);

        _pendingNotifications = GetPendingNotifs();
        // Storage is rewritten only when an entry was actually removed; the platform cancel above
        // happens either way.
        if (_pendingNotifications.Remove(notificationType.ToString()))
        {
            LocalStorage.Instance.StoreObject(LOG_KEY, _pendingNotifications);
        }
    }
}
