/*
 * Builds game conditions from XML: Create reads the node's "type" attribute, normalizes it with
 * Utils.NormalizedString and returns a new instance of the matching GameConditionBase subclass. It
 * passes that same node to the subclass constructor, which parses its own attributes, so any
 * attribute errors surface from this call. Each call returns a new object, and an unrecognized
 * type gives null.
 */
using UnityEngine;
using System.Xml;

//----------------------------------------------------------------------------
// GameCondition factory.
//	Will return a new instance of a subtype of GameConditionBase based on
//	type field of the xml data entry. Warning: currently not
//	caching conditions, caller must handle this on their own.
//
// See GameConditionBase for details.
//----------------------------------------------------------------------------

public class GameConditionFactory {

	/// <summary>
	/// Creates a new GameCondition match condition.
	/// </summary>
	/// <returns>The new GameCondition instance.</returns>
	/// <param name="_xml">Xml node containing the structure of
	/// the GameCondition to be created.</param>
	public static GameConditionBase Create(XmlNode _xml) {
		// A missing type attribute becomes an empty string, which matches no case below and falls
		// through to the null return.
		string type = XMLHelper.GetAttributeString(_xml, "type", string.Empty);

		// The cases are compared against the normalized string, so a new key must be written in
		// the form that normalization produces. Keep each key equal to the class's GetTypeString
		// where saved entries exist, because SetEntry ignores any entry whose type differs from
		// GetTypeString.
		switch (Utils.NormalizedString(type)) {
			case "true": return new GameConditionTrue(_xml);
			case "timeelapsed": return new GameConditionTimeElapsed(_xml);
			case "screenshown": return new GameConditionScreenShown(_xml);
			case "screenhidden": return new GameConditionScreenHidden(_xml);
			case "screentransitionstarted": return new GameConditionScreenTransitionStarted(_xml);
			case "screentransitionended": return new GameConditionScreenTransitionEnded(_xml);
			case "popupshown": return new GameConditionPopupShown(_xml);
			case "menubuttonpressed": return new GameConditionMenuButtonPressed(_xml);
			case "popupbuttonpressed": return new GameConditionPopupButtonPressed(_xml);

			case "levelstarted": return new GameConditionLevelStarted(_xml);
			case "levelended": return new GameConditionLevelEnded(_xml);
			case "levelaborted": return new GameConditionLevelAborted(_xml);
			case "levelwon": return new GameConditionLevelWon(_xml);
			case "levellost": return new GameConditionLevelLost(_xml);
			case "levelturnended": return new GameConditionLevelTurnEnded(_xml);
			case "levelturnstarted": return new GameConditionLevelTurnStarted(_xml);

			// The constructor parses the currency attribute with Enum.Parse, so an unknown
			// currency name throws here instead of returning null.
			case "currency": return new GameConditionCurrency(_xml);
			// Both "minplayerrank" and "playerrank" map to the same class, so the two keys produce
			// identical conditions.
			case "minplayerrank": return new GameConditionPlayerRank(_xml);
			case "playerrank": return new GameConditionPlayerRank(_xml);
			// The tier number is cast straight to Pet.Rarity when a pet evolves, so it must follow
			// that enum's order.
			case "evolutiontier": return new GameConditionEvolutionTier(_xml);
			case "petlevel": return new GameConditionPetLevel(_xml);
			case "evolutionsum": return new GameConditionEvolutionSum(_xml);
			case "upgradesum": return new GameConditionUpgradeSum(_xml);
			case "minibossdefeatedsum": return new GameConditionMiniBossDefeatedSum(_xml);
			case "bossdefeatedsum": return new GameConditionBossDefeatedSum(_xml);
			case "specificbossdefeated": return new GameConditionSpecificBossDefeated(_xml);
			case "specificeventcompleted": return new GameConditionSpecificEventCompleted(_xml);
			// This condition counts only victories reached while LevelManager is in
			// scheduled-event mode, optionally filtered by difficulty.
			case "eventcompletedsum": return new GameConditionEventCompletedSum(_xml);
			case "gachasum": return new GameConditionGachaSum(_xml);
			case "dailybonussum": return new GameConditionDailyBonusSum(_xml);
			case "giftsum": return new GameConditionGiftSum(_xml);
			// The constructor already snapshots the profile balance, so gains are measured from
			// creation and measured again from the value stored at Activate. Spending lowers the
			// baseline without reducing the count.
			case "currencysinceactivation": return new GameConditionCurrencySinceActivation(_xml);
			case "killenemies": return new GameConditionKillEnemies(_xml);
			case "userevives": return new GameConditionUseRevives(_xml);
			case "useattacktype": return new GameConditionUseAttackType(_xml);
			// The material and crafted conditions treat a missing elemental or size as NONE, which
			// matches any material.
			case "evolutionmaterialgained": return new GameConditionEvolutionMaterialGained(_xml);
			case "evolutionmaterialcrafted": return new GameConditionEvolutionMaterialCrafted(_xml);
			case "petlaunched": return new GameConditionPetLaunched(_xml);
			case "petspecialattackarmed": return new GameConditionPetSpecialAttackArmed(_xml);
			case "wavestarted": return new GameConditionWaveStarted(_xml);
			case "waveended": return new GameConditionWaveEnded(_xml);
			case "tapanywhere": return new GameConditionTapAnywhere(_xml);
			case "combobonus": return new GameConditionComboBonus(_xml);
			case "rosterpetselected": return new GameConditionRosterPetSelected(_xml);
			case "teampetsswapped": return new GameConditionTeamPetsSwapped(_xml);
			case "pickupappeared": return new GameConditionPickupAppeared(_xml);
			case "pickupcollected": return new GameConditionPickupCollected(_xml);
			case "levelstatus": return new GameConditionLevelStatus(_xml);
			case "missionstatus": return new GameConditionMissionStatus(_xml);
			case "aimingstarted": return new GameConditionAimingStarted(_xml);
			case "gachamachineactivated": return new GameConditionGachaMachineActivated(_xml);
			case "gachacapsulelaunched": return new GameConditionGachaCapsuleLaunched(_xml);
			case "petrewardspotlightshown": return new GameConditionPetRewardSpotlightShown(_xml);
			case "petrewardspotlighthidden": return new GameConditionPetRewardSpotlightHidden(_xml);
			case "tutorialsequencecompleted": return new GameConditionTutorialSequenceCompleted(_xml);
			case "criticalhit": return new GameConditionCriticalHit(_xml);
			case "soloraidready": return new GameConditionSoloRaidReady(_xml);
			case "connectingoverlayhidden": return new GameConditionConnectingOverlayHidden(_xml);
			case "rosterpetadded": return new GameConditionRosterPetAdded(_xml);
			case "sessionsplayed": return new GameConditionSessionsPlayed(_xml);
			case "norecentpurchases": return new GameConditionNoRecentPurchases(_xml);
		}

		// Callers must check for null, since unknown or misspelled types reach this line instead
		// of throwing.
		return null;
	}
}
