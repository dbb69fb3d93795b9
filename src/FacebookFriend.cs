/*
 * Holds one Facebook user's id, display name and portrait URL, read from and written back to
 * GameSparks data under the keys id, name and avatar.
 */
using UnityEngine;
using GameSparks.Core;
using GameSparks.Api.Messages;
using GameSparks.Api.Responses;

public class FacebookFriend {
	
	public FacebookFriend(){}
	
	public FacebookFriend(GameSparks.Core.GSData data){
		id = data.GetString("id");
		facebookDisplayName = data.GetString("name");
		facebookPortraitURL = data.GetString("avatar");		
	}

	public string id{
		get;
		set;
	}
	
	public string facebookDisplayName{
		get;
		set;
	}
	
	public string facebookPortraitURL{
		get;
		set;
	}

	/// <summary>
	/// Uses the same keys the constructor reads, so the result rebuilds an equal friend.
	/// </summary>
	public GSData ToGSData(){
		GSRequestData data = new GSRequestData();
		data.Add("id", id);
		data.Add("name", facebookDisplayName);
		data.Add("avatar", facebookPortraitURL);
		return data;
	}
}
