/*
 * Holds an account's name, picture and team id, which only the constructor or a derived class can
 * set.
 */
namespace OBDALIA.Renrevel.Account {
	public class AccountProfile {
		/// <summary>
		/// Leaves all three properties null.
		/// </summary>
		public AccountProfile()
		{

		}

		public AccountProfile(string name, string picture, string teamId)
		{
			Name = name;
			Picture = picture;
			TeamId = teamId;
		}

		public string Name {
			get; protected set;
		}

		public string Picture {
			get; protected set;
		}

		public string TeamId {
			get; protected set;
		}
	}
}
