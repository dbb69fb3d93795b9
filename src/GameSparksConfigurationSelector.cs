/*
 * Chooses the backend phase and environment for this build from a downloaded text table.
 * GetConfiguration starts a coroutine that fetches the file and parses each non-comment line as
 * five comma-separated fields. It takes the first entry that matches the running version and
 * platform and is marked release. A failed or empty download, or no matching entry, yields Live
 * and Prod, and the result is delivered once through the stored callback.
 */
using UnityEngine;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;

public class GameSparksConfigurationSelector : MonoBehaviour
{
	//------------------------------------------------------------
	// PRIVATE 
	//------------------------------------------------------------

	private const string CONFIG_URL = "https://config.example/gamesparks_platform.txt";
	private System.Action<GameSparksManager.GSPhase, GameSparksManager.GSEnvironment> m_callback = null;

	//------------------------------------------------------------
	// SINGLETON
	//------------------------------------------------------------

	public static GameSparksConfigurationSelector instance { get; private set; }

	void Awake()
	{
		// The last component to wake becomes the instance; there is no duplicate check.
		instance = this;
	}

	public void GetConfiguration( System.Action<GameSparksManager.GSPhase, GameSparksManager.GSEnvironment> callback )
	{
		m_callback = callback;
		// A second call before the download finishes replaces the callback, so only the latest
		// caller is notified, by whichever download finishes first.
		StartCoroutine( LoadConfiguration() );
	}	

	private IEnumerator LoadConfiguration()
	{
		WWW www = new WWW( CONFIG_URL );
		yield return www;

		if ( !string.IsNullOrEmpty( www.error ) || string.IsNullOrEmpty( www.text ) )
		{
            NotifyResult( GameSparksManager.GSPhase.Live, GameSparksManager.GSEnvironment.Prod );
            yield break;
		}

		List<ConfigurationEntry> configs = new List<ConfigurationEntry>();

		// Splits on CRLF, LF and CR, so a file saved with any of these line endings parses the same.
		string[] lines = www.text.Split( new string[] {"\r\n", "\n", "\r"}, System.StringSplitOptions.RemoveEmptyEntries);
		foreach( string line in lines )
		{
			if( line.StartsWith( "#" ) ) continue;

			ConfigurationEntry entry = new ConfigurationEntry();
			// Malformed lines are skipped one by one instead of aborting the whole table.
			if( entry.Parse( line ) == false )
				continue;

			configs.Add( entry );
		}

		GameSparksManager.GSPhase target = GameSparksManager.GSPhase.Live;
		GameSparksManager.GSEnvironment env = GameSparksManager.GSEnvironment.Prod;

		foreach(ConfigurationEntry config in configs )
		{
			// Line order matters: the first matching entry wins and later ones are ignored.
			if( config.Match() )
			{
				target = config.target;
				env = config.environment;
				break;
			}
		}

		NotifyResult( target, env );
	}

	private void NotifyResult( GameSparksManager.GSPhase target, GameSparksManager.GSEnvironment env )
	{
		if( m_callback != null )
		{
			// The field is cleared before the call, so a callback that calls GetConfiguration
			// again keeps its new callback.
			System.Action<GameSparksManager.GSPhase, GameSparksManager.GSEnvironment> callback = m_callback;
			m_callback = null;
			callback( target, env );
		}
	}

	private class ConfigurationEntry
	{
		public string version;
		public RuntimePlatform os;
		public bool debug;
		public GameSparksManager.GSPhase target;
		public GameSparksManager.GSEnvironment environment;

		private static readonly Regex removeWhitespaceRe = new Regex( "\\s+" );

		public bool Parse( string csvLine )
		{		
			// All whitespace is removed first. Example: "1.2, Android, release, preview, staging"
			// becomes five fields giving version "1.2", Android, debug false, Preview and Staging.
			// Empty fields vanish under RemoveEmptyEntries, so "1.2,,Android,..." has fewer than
			// five fields and fails.
			csvLine = removeWhitespaceRe.Replace( csvLine, string.Empty );

			string[] args = csvLine.Split( new string[] {","}, System.StringSplitOptions.RemoveEmptyEntries );

			if( args.Length != 5 ) return false;

			version = args[0];

			switch( args[1].ToLowerInvariant() )
			{
			case "ios":     os = RuntimePlatform.IPhonePlayer; break;
			case "android": os = RuntimePlatform.Android; break;
			case "windows": os = RuntimePlatform.WindowsPlayer; break;
			// "editor" maps only to the Windows editor platform, so such a line never matches in
			// an editor running on another OS.
			case "editor":  os = RuntimePlatform.WindowsEditor; break;

			default:
				return false;
			}

			if( args[2].ToLowerInvariant() == "debug" ) debug = true;
			else if( args[2].ToLowerInvariant() == "release" ) debug = false;
			else return false;

			if( args[3].ToLowerInvariant() == "preview" ) target = GameSparksManager.GSPhase.Preview;
			else if( args[3].ToLowerInvariant() == "live" ) target = GameSparksManager.GSPhase.Live;
			else return false;

			if( args[4].ToLowerInvariant() == "prod" ) environment = GameSparksManager.GSEnvironment.Prod;
			else if( args[4].ToLowerInvariant() == "staging" ) environment = GameSparksManager.GSEnvironment.Staging;
			else environment  = GameSparksManager.GSEnvironment.Prod;

			return true;
		}

		public bool Match()
		{
			// check app version
			if( version != Game.VERSION ) return false;

			// check os 
			if( os != Application.platform ) return false;

			// check debug
			if( debug != false ) return false;

			return true;
		}

		public override string ToString ()
		{
			return string.Format ("{{ PlatformConfig: ( {0}, {1}, {2} ) -> {3} }}", version, os, debug, target );
		}
	}
}
