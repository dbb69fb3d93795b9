// Stand-in for the GameSparks SDK's Unity side (GameSparksUnity, GameSparksSettings, GameSparks.Platforms).
using GameSparks.Core;
using UnityEngine;

/// <summary>Starts the connection: its Start adds the platform component that GS runs on.</summary>
public class GameSparksUnity : MonoBehaviour
{
	void Start()
	{
		GSConnection.Initialise(gameObject.AddComponent<GameSparks.Platforms.PlatformBase>());
	}
}

public class GameSparksSettings
{
	public static string ApiKey { get; set; }

	public static string ApiSecret { get; set; }

	public static bool PreviewBuild { get; set; }

	public static bool DebugBuild { get; set; }
}

namespace GameSparks.Platforms
{
	/// <summary>The connection's clock: from its first Update GS is available, and each Update delivers answers and messages.</summary>
	public class PlatformBase : MonoBehaviour
	{
		void Update()
		{
			GSConnection.Pump(this);
		}
	}
}
