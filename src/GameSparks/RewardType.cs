namespace GameSparks
{
	/// <summary>
	/// The kind of a server reward (see Consts.RewardTypeByString) or of a gift.
	/// </summary>
	public enum RewardType
	{
		STAMINA,
		GOLD,
		CREDITS,
		PET,
		EVOLUTION_MATERIAL,
		GACHA_TOKENS
	}
}
