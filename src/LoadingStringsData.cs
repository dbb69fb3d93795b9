/*
 * Holds the loading screen's texts keyed first by language name and then by string id, with
 * English as the only language present. LoaderOffline.GetString looks up m_selectedLanguage here
 * and falls back to the English entry, so that entry must stay. DrawStatusText reads the
 * connecting and loading progress ids from it. A further language is added as another outer entry
 * whose key matches the language name the loader selects, with the same inner ids.
 */
using System.Collections.Generic;

public class LoadingStringsData
{
	public static readonly Dictionary<string, Dictionary<string, string>> LANGUAGES = new Dictionary<string, Dictionary<string, string>>
	{
		// English
		{
			"English",
			new Dictionary<string, string>
			{
				// Logos
				{"LOADING_LEGAL_TEXT", "© 2016 Cytavik Ltd."},
				
				// Progress
				{"LOADING_PROGRESS_CONNECTING", "CONNECTING..."},
				{"LOADING_PROGRESS_DOWNLOADING", "DOWNLOADING..."},
				{"LOADING_PROGRESS_LOADING", "LOADING..."},
				
				// Popup messages
				{"LOADING_POPUP_UPDATE_REQUIRED_TITLE", "UPDATE REQUIRED" },
				{"LOADING_POPUP_UPDATE_REQUIRED_TEXT", "A new version of the game is\navailable for download!" },
				{"LOADING_POPUP_UPDATE_REQUIRED_BUTTON", "GET IT!" },
				{"LOADING_POPUP_GENERAL_ERROR_TITLE", "ERROR" },
				{"LOADING_POPUP_GENERAL_ERROR_TEXT", "Game loading has failed" },
				{"LOADING_POPUP_CORRUPT_INSTALL_TITLE", "CORRUPTED INSTALLATION" },
				{"LOADING_POPUP_CORRUPT_INSTALL_TEXT", "Please check your SD card\nor re-install the game" },
				{"LOADING_POPUP_CORRUPT_INSTALL_BUTTON", "REINSTALL" },
				{"LOADING_POPUP_CONNECTION_ERROR_TITLE", "CONNECTION ERROR" },
				{"LOADING_POPUP_CONNECTION_ERROR_TEXT", "Please make sure you are connected\nto the Internet and try again." },
				{"LOADING_POPUP_CONNECTION_ERROR_BUTTON", "RETRY" },
				{"LOADING_POPUP_PROFILE_ERROR_TITLE", "PROFILE NOT FOUND" },
				{"LOADING_POPUP_PROFILE_ERROR_TEXT", "Please make sure you are connected\nto the Internet and try again." },
				{"LOADING_POPUP_PROFILE_ERROR_BUTTON", "RETRY" },
			}
		},
	};
}
