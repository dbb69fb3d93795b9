using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Reports the game's analytics events. No analytics service is reachable here, so each event is
/// written to the log as one line: "analytics: name key=value key=value".
/// It is a plain singleton, so it exists from the first loading step on, before any scene.
/// </summary>
public sealed class AnalyticsManager
{
	//======================================
	// Singleton
	//======================================
	static readonly AnalyticsManager m_instance = new AnalyticsManager();
	public static AnalyticsManager Instance {
		get { return m_instance; }
	}

	private AnalyticsManager() {}

	//======================================
	// Reporting
	//======================================
	/// <summary>
	/// Reports _eventName with optional parameters. _sendNow false lets a service batch the
	/// event; the log has no batching, so every event is written at once.
	/// </summary>
	public void Report(string _eventName, Dictionary<string, string> _params = null, bool _sendNow = true)
	{
		Write(_eventName, _params);
	}

	/// <summary>
	/// Reports _eventName with a single parameter.
	/// </summary>
	public void Report(string _eventName, string _paramName, string _paramValue, bool _sendNow = true)
	{
		Write(_eventName, new Dictionary<string, string> { { _paramName, _paramValue } });
	}

	/// <summary>
	/// Reports a step of the loading sequence, before any manager exists; the parameters come in
	/// name, value pairs: ReportLoadingEvent("loading-step-complete", "step", "Hatch login").
	/// </summary>
	public static void ReportLoadingEvent(string _eventName, params object[] _nameValuePairs)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		for(int i = 0; i + 1 < _nameValuePairs.Length; i += 2) {
			parameters[string.Format("{0}", _nameValuePairs[i])] = string.Format("{0}", _nameValuePairs[i + 1]);
		}
		Write(_eventName, parameters);
	}

	public static void ReportLoadingEvent(string _eventName, Dictionary<string, string> _params)
	{
		Write(_eventName, _params);
	}

	//======================================
	// Internal
	//======================================
	private static void Write(string _eventName, Dictionary<string, string> _params)
	{
		StringBuilder line = new StringBuilder("analytics: ").Append(_eventName);
		if(_params != null) {
			foreach(KeyValuePair<string, string> param in _params) {
				line.Append(' ').Append(param.Key).Append('=').Append(param.Value);
			}
		}
		Debug.Log(line.ToString());
	}
}
