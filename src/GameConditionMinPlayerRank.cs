using System.Collections.Generic;
using System.Xml;


/// <summary>
/// Condition to check the player's rank
/// </summary>
public class GameConditionMinPlayerRank : GameConditionBase {	
	// Member vars
	//------------------------------------------------------------------------------
	private int m_rank;

	/// <summary>
	/// The single expected attribute is "rank".
	/// </summary>
	private static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool>() {
		{ "rank", false }
	};
	
	// Public methods
	//------------------------------------------------------------------------------
	/// <summary>
	/// Constructor from XML node.
	/// Expected format:
	/// <Condition type="minplayerrank" rank="2"/>
	/// </summary>
	/// <param name="xml">XML node with the condition definition.</param>
	public GameConditionMinPlayerRank(XmlNode xml) : base(xml) {
		VerifyAttributes(xml, EXPECTED_ATTRIBUTES);
		// Read after the attribute check so a bad node is reported before parsing.
		m_rank = XMLHelper.GetAttributeInt(xml, "rank");
	}
	
	/// <summary>
	/// Condition type.
	/// </summary>
	/// <returns>Condition type.</returns>
	public override string GetTypeString() {
		return "minplayerrank";
	}
	
	/// <summary>
	/// Is condition matched?
	/// </summary>
	/// <returns><c>true</c>, if player rank is equal or greater than the specified one, <c>false</c> otherwise.</returns>
	public override bool IsMatched() {
		// Inclusive: a player whose rank equals the required one passes.
		if(Profile.Instance.player.rank >= m_rank) return true;
		
		// By default not passed
		return false;
	} 
}
