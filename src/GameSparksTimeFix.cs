/*
 * Extension methods that mark dates as UTC when writing to and reading from GameSparks data.
 */
using System;
using System.Security.Cryptography;
using GameSparks.Core;


public static class GameSparksTimeFix{

	public static GSRequestData AddDateUTC(this GSRequestData gsreq, string key, DateTime dateTime){
		// SpecifyKind relabels the value without converting it, so a local 10:00 is sent as 10:00
		// UTC.
		DateTime UTCtime = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
		gsreq.AddDate(key, UTCtime);
		return gsreq;
	}
	
	public static DateTime? GetDateUTC(this GSData gsdata, string key){
		DateTime? dt = null;
		try{
			dt = gsdata.GetDate(key);
		}catch(Exception){
			return null;
		}
		if (dt == null)
			return dt;
		return DateTime.SpecifyKind(dt.Value, DateTimeKind.Utc);
	}
}
