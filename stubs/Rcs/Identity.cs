// Stand-in for the Hatch SDK (Rcs): identity (sign-in) and user profiles. Unreachable, nobody is ever logged in. Reachable,
// the automatic login signs this device in as a guest, with an account id made on first use and kept in
// persistentDataPath/hatch_account.txt; no social network is connected.
using System;
using System.Collections.Generic;
using System.IO;

namespace Rcs
{
	public class IdentitySessionParameters
	{
		public string ServerUrl { get; set; }
		public string ClientId { get; set; }
		public string ClientVersion { get; set; }
		public string ClientSecret { get; set; }
		public string DistributionChannel { get; set; }
	}

	public class IdentitySessionBase
	{
	}

	public class Identity : IdentitySessionBase
	{
		public enum LoginMethod { LoginAuto, LoginGuest, LoginFacebook }
		public enum LoginView { ViewSignUp }
		public enum StatusCode { UserNotAvailable, UserRegistered }

		private IdentitySessionParameters m_parameters;
		// The profile of nobody until a login: no account, no connected networks.
		private User m_user = new User(string.Empty, new SocialNetworkProfiles());
		private StatusCode m_status = StatusCode.UserNotAvailable;

		public Identity(IdentitySessionParameters parameters)
		{
			m_parameters = parameters;
		}

		public void Login(LoginMethod method, Action onSuccess, Action<int, string> onError)
		{
			if (!Application.Reachable || method == LoginMethod.LoginFacebook)
			{
				Application.Post(() => onError(Application.ERROR_NETWORK, Application.Reachable ? "Facebook login failed" : Application.NETWORK_MESSAGE));
				return;
			}
			Application.Post(() =>
			{
				string path = Path.Combine(UnityEngine.Application.persistentDataPath, "hatch_account.txt");
				if (!File.Exists(path))
				{
					File.WriteAllText(path, Guid.NewGuid().ToString("N"));
				}
				m_user = new User(File.ReadAllText(path).Trim(), new SocialNetworkProfiles());
				m_status = StatusCode.UserRegistered;
				onSuccess();
			});
		}

		public void LoginWithUi(LoginView view, Action onSuccess, Action<int, string> onError)
		{
			Application.Post(() => onError(Application.ERROR_NETWORK, Application.NETWORK_MESSAGE));
		}

		public StatusCode GetStatus()
		{
			return m_status;
		}

		public User GetUserProfile()
		{
			return m_user;
		}

		public string GetNickname()
		{
			return string.Empty;
		}

		/// <summary>Local path of the avatar image; empty, as none was ever downloaded.</summary>
		public string GetAvatar(int size)
		{
			return string.Empty;
		}
	}

	public class User
	{
		public enum Type { TypeSocial }
		public enum SocialNetwork { SocialNetworkFacebook }

		public class SocialNetworkProfile
		{
			public SocialNetwork SocialNetwork { get; internal set; }
			public string Uid { get; internal set; }
			public string Name { get; internal set; }
			public string AvatarUrl { get; internal set; }
		}

		private string m_accountId;
		private SocialNetworkProfiles m_profiles;

		internal User(string accountId, SocialNetworkProfiles profiles)
		{
			m_accountId = accountId;
			m_profiles = profiles;
		}

		public string GetAccountId()
		{
			return m_accountId;
		}

		public SocialNetworkProfiles GetSocialNetworkProfiles()
		{
			return m_profiles;
		}

		public List<SocialNetworkProfile> GetConnectedSocialNetworks()
		{
			return new List<SocialNetworkProfile>(m_profiles);
		}

		public string GetAvatarUrl(Type type, int size)
		{
			return m_profiles.Count > 0 ? m_profiles[0].AvatarUrl : string.Empty;
		}
	}

	public class SocialNetworkProfiles : List<User.SocialNetworkProfile>
	{
	}

	public class Users : List<User>
	{
	}

	public class SocialNetworks : List<User.SocialNetwork>
	{
	}
}
