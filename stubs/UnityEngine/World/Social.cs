// Stand-in for UnityEngine.Social and the SocialPlatforms user types: one local user kept in memory (see README).
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
		Texture2D image { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		bool authenticated { get; }
		bool underage { get; }
		IUserProfile[] friends { get; }
	}

	internal class LocalUser : ILocalUser
	{
		public string userName { get; set; } = "";
		public string id { get; set; } = "0";
		public Texture2D image { get; set; }
		public bool authenticated { get; set; }
		public bool underage { get; set; }
		public IUserProfile[] friends { get; set; } = new IUserProfile[0];
	}
}

namespace UnityEngine
{
	public static class Social
	{
		static LocalUser s_User = new LocalUser();
		static Social() { EngineLoop.onReset += () => s_User = new LocalUser(); }
		public static ILocalUser localUser { get { return s_User; } }
	}
}
