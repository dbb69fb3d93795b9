/*
 * Wraps a GameSparks typed response into error fields. Every string starts empty and errorCode
 * starts at 0, so a response without errors yields isError false and nothing else set.
 */
using System;
using System.Text;
using GameSparks.Core;
using System.Security.Cryptography;

public class GameSparksError
{
	public GameSparksError()
	{
		errorCode = 0;
		errorMessage = string.Empty;
		innerError = string.Empty;
		rawError = string.Empty;
	}

	public GameSparksError( GameSparks.Core.GSTypedResponse resp )
	{
		errorCode = 0;
		errorMessage = string.Empty;
		innerError = string.Empty;
		rawError = string.Empty;

		isError = resp.HasErrors;
		if ( !isError )
			return;
			
		rawError = resp.Errors.JSON;

		// The code stays -255 unless the message has at least two parts when split on "||". A
		// single-part message also leaves the message text empty.
		errorCode = -255;
		string error = resp.Errors.GetString( "message" );
		if ( !string.IsNullOrEmpty( error ) ) {

			string[] parts = error.Split( new string[] {"||"}, System.StringSplitOptions.RemoveEmptyEntries );
			if ( parts.Length > 1 ) {
				int strErrorCode = -255;
				// TryParse writes 0 when parsing fails, so "abc||Bad" gives code 0 rather than
				// -255.
				int.TryParse( parts[0], out strErrorCode );
				errorCode = strErrorCode;
			}
			// Text is taken from the second part, so "12||Bad" sets both the code and the
			// message.
			if ( parts.Length > 1 )
				errorMessage = parts[ 1 ];
			if ( parts.Length > 2 )
				innerError = parts[ 2 ];
		}

		// The flags below are set only on an exact match of these error values, and otherwise stay
		// false.
		if ( !string.IsNullOrEmpty( resp.Errors.GetString( "requestId" ) ) && resp.Errors.GetString( "requestId" ) == "ALREADY_PROCESSED" )
			alreadyProcessed = true;

		if ( !string.IsNullOrEmpty( resp.Errors.GetString( "authentication" ) ) && resp.Errors.GetString( "authentication" ) == "NOTAUTHORIZED" )
			notAuthenticated = true;

		if ( !string.IsNullOrEmpty( resp.Errors.GetString( "error" ) ) && resp.Errors.GetString( "error" ) == "timeout" )
			clientTimeout = true;
	}

	public bool isError {
		get;
		set;
	}

	public int errorCode {
		get;
		set;
	}

	public string errorMessage {
		get;
		set;
	}

	public string innerError {
		get;
		set;
	}

	public string rawError {
		get;
		set;
	}

	public bool notAuthenticated {
		get;
		set;
	}

	public bool clientTimeout {
		get;
		set;
	}
	
	public bool notAvailable {
		get;
		set;
	}

	public bool alreadyProcessed {
		get;
		set;
	}
}
