// The online test start (a test helper, not part of the game). By its own call it sets what a device with the
// installed game reports to the engine stand-in (a reachable network, a data path ending in ".obb"), points the
// Hatch stand-in at the service's files kept beside it (Hatch/), and plays the GameSparks server's side: each
// event key is answered by a handler, as the server script would, from the request and a small world (World.json:
// another player and a clan) kept in GAME_DATA_DIR/server_world.json, so a second run reads what the first wrote.
// Then it runs the game's own online start, with the same typed commands.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using GameSparks.Core;
using UnityEngine;

/// <summary>
/// The GameSparks server's side. Each job's file is a part of this class that registers its event keys in its
/// own [ModuleInitializer] method, which runs before Main.
/// </summary>
public static partial class Server
{
	private const string WORLD_FILE = "/server_world.json";

	private static GSRequestData s_world;

	public static void Main(string[] _args)
	{
		EngineHost.DeviceReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		EngineHost.DeviceDataPath = Path.Combine(AppContext.BaseDirectory, "main.obb");
		Rcs.Application.ServerFiles = Path.Combine(AppContext.BaseDirectory, "Hatch");

		string[] args = new string[_args.Length + 1];
		args[0] = "online";
		_args.CopyTo(args, 1);
		GameStart.Main(args);
	}

	//======================================
	// The world
	//======================================
	/// <summary>The server's state: "players" by GameSparks id (with their "profile" document), "clans" by id.</summary>
	public static GSRequestData world {
		get {
			if(s_world == null) {
				string path = Application.persistentDataPath + WORLD_FILE;
				s_world = new GSRequestData(File.ReadAllText(File.Exists(path) ? path : Path.Combine(AppContext.BaseDirectory, "World.json")));
			}
			return s_world;
		}
	}

	public static void Save()
	{
		File.WriteAllText(Application.persistentDataPath + WORLD_FILE, world.JSON);
	}

	/// <summary>A section of a document, made empty when missing.</summary>
	public static GSData Section(GSData _data, string _key)
	{
		if(_data.GetGSData(_key) == null) _data.BaseData[_key] = new GSData();
		return _data.GetGSData(_key);
	}

	/// <summary>The signed-in player's entry, made on the first request.</summary>
	public static GSData player {
		get { return Section(Section(world, "players"), GSServer.UserId); }
	}

	/// <summary>An error the game's code reads as "code||message||".</summary>
	public static GSServerException Error(int _code, string _message)
	{
		return new GSServerException(_code + "||" + _message + "||");
	}

	//======================================
	// Profile
	//======================================
	[ModuleInitializer]
	internal static void HandleProfile()
	{
		GSServer.Handle("Profile_Get", _request => new GSRequestData().AddObject("profile", Section(player, "profile")));

		// The sections sent replace those stored; the others stay.
		GSServer.Handle("Profile_Set", _request => {
			GSData profile = Section(player, "profile");
			foreach(var section in _request.GetGSData("profile").BaseData) {
				profile.BaseData[section.Key] = section.Value;
			}
			Save();
			return null;
		});
	}
}
