/*
 * Provider whose Uid is a plain settable property. Forget also clears that Uid, so IsConnected
 * turns false.
 */
using OBDALIA.Renrevel.Account;

namespace OBDALIA.Social
{
	public class RenrevelProvider : AuthProviderBase
	{
		#region ISocialProvider

		public override void Forget()
		{
			base.Forget();

			Uid = null;
		}
		#endregion

		// Social network stuff
		#region ISocialNetworkStatus

		public override ProviderType ProviderType 	{ get { return ProviderType.RENREVEL; } }
		public override string Uid { get; set; }

		#endregion
	}
}
