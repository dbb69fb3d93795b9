/*
 * Holds a gift between two friends, read from GSData and written back with ToGSData. A missing
 * type reads as 0, which is STAMINA.
 */
using System;
using System.Collections.Generic;
using GameSparks.Core;

public class FacebookGift {
	public FacebookGift () {}
	public FacebookGift (GSData data) {
		id = data.GetGSData("_id").GetString("$oid");
		type = (FacebookGift.Type)data.GetInt("type").GetValueOrDefault();
		param = data.GetString("param");
		amount = data.GetInt("amount").GetValueOrDefault();
		if (data.GetGSData("sender") != null) {
			// Sender and target are built only when their nested objects are present, and
			// otherwise stay null.
			sender = new FacebookFriend(data.GetGSData("sender"));
		}
		if (data.GetGSData("target") != null) {
			target = new FacebookFriend(data.GetGSData("target"));
		}
	}

	public string id {
		get;
		set;
	}

	public Type type {
		get;
		set;
	}

	public string param {
		get;
		set;
	}
		
	public int amount {
		get;
		set;
	}

	public FacebookFriend sender {
		get;
		set;
	}

	public FacebookFriend target {
		get;
		set;
	}

	public GSData ToGSData() {
		// The id is not written back, and sender and target are included only when set.
		var gsdata = new GSRequestData();
		gsdata.Add("type", (int)type);
		gsdata.Add("param", param);
		gsdata.Add("amount", amount);
		if (sender != null) {
			gsdata.Add("sender", sender.ToGSData());
		}
		if (target != null) {
			gsdata.Add("target", target.ToGSData());
		}
		return gsdata;
	}
	
	
	public enum Type {
		STAMINA,
		GACHA_TOKEN	
	}
}
