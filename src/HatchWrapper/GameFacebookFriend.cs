/*
 * Plain field record for a friend: IDs, name, avatar URL, texture and texture UV rect.
 */
using System;
using HatchWrapper;
using UnityEngine;

namespace HatchWrapper
{
	public class GameFacebookFriend
	{
		public String accountID;
		public String fbID;
		public String name;
		public Texture2D texture;
		public Rect uv;
		public String avatarUrl;
	}
}
