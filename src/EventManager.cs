/*
 * A static publish-and-subscribe hub for game notifications. Each notification has its own
 * delegate type, a static event of that type, and a static Raise method that passes the caller's
 * arguments unchanged to whatever handlers are attached. Code that reacts to a notification adds a
 * handler with += and removes it with -=. Code where the notification happens calls the matching
 * Raise method, so neither side holds a reference to the other. Every Raise method follows the
 * same two steps: test the event for null, then invoke it synchronously on the caller's thread.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Because every member is declared with the event keyword, only code inside this class can invoke
/// these delegates. Other classes can only add or remove handlers, which is why each event has a
/// public Raise method below. All members shown are static, so none of them needs an instance of
/// this component.
/// </summary>
public class EventManager : MonoBehaviour
{
	#region Events

	/// <summary>
	/// Each delegate type is used by exactly one event, and its parameter list fixes the arguments
	/// the matching Raise method must accept. Adding a notification takes three pieces: a delegate,
	/// an event and a Raise method.
	/// </summary>
	public delegate void ManagersInitializedEventHandler();
	/// <summary>
	/// Static events keep a reference to every subscriber for as long as its handler stays
	/// attached. An object that never removes its handler keeps receiving calls, and stays
	/// reachable, even after it is no longer in use, so each += needs a matching -=.
	/// </summary>
	public static event ManagersInitializedEventHandler OnManagersInitialized;

	/// <summary>
	/// Loading and saving the profile each have separate success and error events, all taking no
	/// arguments. A listener that must react to both outcomes has to subscribe to both events, and
	/// an error handler is told nothing about what failed.
	/// </summary>
	public delegate void	ProfileLoadedEventHandler();
	public static event		ProfileLoadedEventHandler	OnProfileLoaded;

	public delegate void	ProfileLoadErrorEventHandler();
	public static event		ProfileLoadErrorEventHandler	OnProfileLoadError;

	public delegate void	ProfileSavedEventHandler();
	public static event		ProfileSavedEventHandler	OnProfileSaved;

	public delegate void	ProfileSaveErrorEventHandler();
	public static event		ProfileSaveErrorEventHandler	OnProfileSaveError;

	/// <summary>
	/// Pause and resume are two independent events. This class does not store whether the game is
	/// currently paused, so a listener that needs that state must record it from these calls.
	/// </summary>
	public delegate void	GamePausedEventHandler();
	public static event		GamePausedEventHandler	OnGamePaused;

	public delegate void	GameResumedEventHandler();
	public static event		GameResumedEventHandler	OnGameResumed;

	/// <summary>
	/// Unlock notifications carry only a string id, which is forwarded exactly as given, with no
	/// check for null or empty values.
	/// </summary>
	public delegate void	LevelUnlockedEventHandler ( string id );
	public static event		LevelUnlockedEventHandler	OnLevelUnlocked;

	public delegate void	RegionUnlockedEventHandler ( string id );
	public static event		RegionUnlockedEventHandler	OnRegionUnlocked;

	/// <summary>
	/// The id, count and free-activation flag reach handlers exactly as the caller passes them. A
	/// count of zero or below is not rejected here.
	/// </summary>
	public delegate void GachaUsedEventHandler(string id, int count, bool freeActivation);
	public static event GachaUsedEventHandler OnGachaUsed;

	public delegate void GachaMachineActivatedEventHandler();
	public static event GachaMachineActivatedEventHandler OnGachaMachineActivated;

	/// <summary>
	/// The spotlight instance itself is passed, so handlers get a reference to the caller's object
	/// rather than a copy of its state at raise time.
	/// </summary>
	public delegate void PetRewardSpotlightShownEventHandler(MenuPetRewardSpotlight spotlight);
	public static event PetRewardSpotlightShownEventHandler OnPetRewardSpotlightShown;

	public delegate void PetRewardSpotlightHiddenEventHandler(MenuPetRewardSpotlight spotlight);
	public static event PetRewardSpotlightHiddenEventHandler OnPetRewardSpotlightHidden;

	/// <summary>
	/// The index is forwarded unchecked; its valid range is decided by the code that raises the
	/// event.
	/// </summary>
	public delegate void DailyBonusConsumedEventHandler ( int index );
	public static event DailyBonusConsumedEventHandler	OnDailyBonusConsumed;

	/// <summary>
	/// List&lt;string&gt; is a reference type, so every handler receives the same list object the
	/// caller passed. If one handler adds or removes entries, later handlers and the caller see the
	/// changed list.
	/// </summary>
	public delegate void	GiftSentEventHandler ( List<string> friendId );
	public static event		GiftSentEventHandler	OnGiftSent;

	public delegate void	EvolutionMaterialGainedEventHandler ( string id );
	public static event		EvolutionMaterialGainedEventHandler	OnEvolutionMaterialGained;

	public delegate void	EvolutionMaterialCraftedEventHandler ( string id );
	public static event		EvolutionMaterialCraftedEventHandler	OnEvolutionMaterialCrafted;

	/// <summary>
	/// Loading and unloading start carry no arguments, unlike the level events that follow, which
	/// hand handlers the Level object.
	/// </summary>
	public delegate void	LevelLoadingStartedEventHandler ();
	public static event		LevelLoadingStartedEventHandler	OnLevelLoadingStarted;

	public delegate void	LevelUnloadingStartedEventHandler ();
	public static event		LevelUnloadingStartedEventHandler	OnLevelUnloadingStarted;

	/// <summary>
	/// Start, end and abort are separate events. Nothing here makes an end or abort follow a start,
	/// or stops both end and abort from being raised for the same level, so the order depends
	/// entirely on the callers.
	/// </summary>
	public delegate void	LevelStartedEventHandler(Level level);
	public static event		LevelStartedEventHandler	OnLevelStarted;

	public delegate void	LevelEndedEventHandler(Level level);
	public static event		LevelEndedEventHandler	OnLevelEnded;

	public delegate void	LevelAbortedEventHandler(Level level);
	public static event		LevelAbortedEventHandler	OnLevelAborted;

	public delegate void LevelIntroEndedEventHandler(Level level);
	public static event LevelIntroEndedEventHandler OnLevelIntroEnded;

	/// <summary>
	/// By their parameter names, both panning events carry the upcoming wave's number (nextWave).
	/// The wave start and end events below carry an index for the wave itself, so handlers must not
	/// assume these numbers line up.
	/// </summary>
	public delegate void LevelWaveTransitionPanningStartedEventHandler(Level level, int nextWave);
	public static event LevelWaveTransitionPanningStartedEventHandler OnLevelWaveTransitionPanningStarted;

	public delegate void LevelWaveTransitionPanningEndedEventHandler(Level level, int nextWave);
	public static event LevelWaveTransitionPanningEndedEventHandler OnLevelWaveTransitionPanningEnded;

	/// <summary>
	/// Only the wave start event has a boss flag, so a listener that needs to know a wave had a
	/// boss when it ends must remember the flag from the start.
	/// </summary>
	public delegate void	LevelWaveStartedEventHandler ( Level level, int index, bool boss );
	public static event		LevelWaveStartedEventHandler	OnLevelWaveStarted;

	public delegate void	LevelWaveEndedEventHandler ( Level level, int index );
	public static event		LevelWaveEndedEventHandler	OnLevelWaveEnded;

	/// <summary>
	/// Both turn events name the Character.Side taking the turn. Only the start event also carries
	/// willPetAttack, so handlers that need it later have to keep it themselves.
	/// </summary>
	public delegate void LevelTurnStartedEventHandler(Level level, Character.Side side, bool willPetAttack);
	public static event LevelTurnStartedEventHandler OnLevelTurnStarted;

	public delegate void LevelTurnEndedEventHandler(Level level, Character.Side side);
	public static event LevelTurnEndedEventHandler OnLevelTurnEnded;

	/// <summary>
	/// Won, lost, player death and revival are four separate events, each taking only the Level.
	/// This class gives no guarantee about their relative order or how many times each is raised.
	/// </summary>
	public delegate void	LevelWonEventHandler ( Level level );
	public static event		LevelWonEventHandler	OnLevelWon;

	public delegate void	LevelLostEventHandler ( Level level );
	public static event		LevelLostEventHandler	OnLevelLost;

	public delegate void	LevelPlayerDiedEventHandler(Level level);
	public static event		LevelPlayerDiedEventHandler	OnLevelPlayerDied;

	public delegate void	LevelPlayerRevivedEventHandler(Level level);
	public static event		LevelPlayerRevivedEventHandler	OnLevelPlayerRevived;

	public delegate void	LevelBossIntroStartedEventHandler ( Level level );
	public static event		LevelBossIntroStartedEventHandler OnLevelBossIntroStarted;
	
	/// <summary>
	/// The four pet movement events each pass just the Pet. Nothing here enforces a sequence such
	/// as launched before coasting before stopped.
	/// </summary>
	public delegate void PetActivatedEventHandler ( Pet pet );
	public static event PetActivatedEventHandler OnPetActivated;
	
	public delegate void PetLaunchedEventHandler ( Pet pet );
	public static event PetLaunchedEventHandler OnPetLaunched;
	
	public delegate void PetCoastingEventHandler ( Pet pet );
	public static event PetCoastingEventHandler OnPetCoasting;
	
	public delegate void PetStoppedEventHandler ( Pet pet );
	public static event PetStoppedEventHandler OnPetStopped;

	/// <summary>
	/// Count and mana are plain integers forwarded as given. Both the pet and its ally are passed
	/// as separate references.
	/// </summary>
	public delegate void PetAllyAssistEventHandler ( Pet pet, Pet ally, int count, int mana );
	public static event PetAllyAssistEventHandler OnPetAllyAssist;

	/// <summary>
	/// Damage and its two modifiers are passed as separate floats. This class does no arithmetic on
	/// them, so each handler decides whether to use the damage value alone or the individual
	/// factors.
	/// </summary>
	public delegate void PetHitEventHandler (	Pet pet, 
												Character attacker, 
												float damage, 
												float elementalDamageModifier,
												float leaderSkillDamageModifier );
	public static event PetHitEventHandler OnPetHit;

	public delegate void	PetHealedEventHandler ( Pet pet, float hitPoints );
	public static event		PetHealedEventHandler OnPetHealed;

	public delegate void PetAttackedEventHandler (	Pet pet,
													bool special,
													bool piercing,
													int comboCount	);
	public static event PetAttackedEventHandler OnPetAttacked;
	
	/// <summary>
	/// The predicted variant has no piercing flag. Its delegate signature therefore differs from
	/// OnPetAttacked, and a single handler method cannot subscribe to both.
	/// </summary>
	public delegate void PetAttackedPredictedEventHandler ( Pet pet,
															bool special,
															int comboCount	);
	public static event PetAttackedPredictedEventHandler OnPetAttackedPredicted;

	public delegate void	PetSpecialAttackArmedEventHandler ( Pet pet );
	public static event		PetSpecialAttackArmedEventHandler OnPetSpecialAttackArmed;

	/// <summary>
	/// Both the previous and the current pet id are passed, so a handler can link the two without
	/// keeping its own record of the old id.
	/// </summary>
	public delegate void	PetEvolvedEventHandler ( string previousPetId, string currentPetId );
	public static event		PetEvolvedEventHandler OnPetEvolved;

	public delegate void	PetLevelIncreasedEventHandler ( string petId );
	public static event		PetLevelIncreasedEventHandler OnPetLevelIncreased;

	/// <summary>
	/// Entry and exit both carry a boss flag, so handlers can tell boss enemies apart without
	/// inspecting the Enemy object.
	/// </summary>
	public delegate void EnemyEnteredEventHandler(Enemy enemy, bool boss);
	public static event EnemyEnteredEventHandler OnEnemyEntered;

	public delegate void EnemyExitedEventHandler(Enemy enemy, bool boss);
	public static event EnemyExitedEventHandler OnEnemyExited;

	/// <summary>
	/// Enemy hits carry one more float than pet hits, a critical-hit damage modifier. Handlers for
	/// the two hit events therefore need different method signatures.
	/// </summary>
	public delegate void EnemyHitEventHandler(Enemy enemy,
		Character attacker,
		float damage,
		float elementalDamageModifier,
		float leaderSkillDamageModifier,
		float criticalHitDamageModifier);
	public static event EnemyHitEventHandler OnEnemyHit;

	public delegate void EnemyDiedEventHandler(Enemy enemy);
	public static event EnemyDiedEventHandler OnEnemyDied;

	public delegate void BossDeathAnimationFinishedEventHandler(Enemy boss);
	public static event BossDeathAnimationFinishedEventHandler OnBossDeathAnimationFinished;

	/// <summary>
	/// An attack can be closed by either OnAttackEnded or OnAttackAborted. A listener that tracks
	/// attacks in progress needs to handle both, or aborted attacks stay open in its records.
	/// </summary>
	public delegate void AttackStartedEventHandler(Attack attack, Character attacker);
	public static event AttackStartedEventHandler OnAttackStarted;

	/// <summary>
	/// Only the executed event carries a damage value; the started, ended and aborted events pass
	/// just the attack and the attacker.
	/// </summary>
	public delegate void AttackExecutedEventHandler(Attack attack, Character attacker, float damage);
	public static event AttackExecutedEventHandler OnAttackExecuted;

	public delegate void AttackEndedEventHandler(Attack attack, Character attacker);
	public static event AttackEndedEventHandler OnAttackEnded;

	public delegate void AttackAbortedEventHandler(Attack attack, Character attacker);
	public static event AttackAbortedEventHandler OnAttackAborted;

	public delegate void	PickupAppearedEventHandler ( Pickup pickup );
	public static event		PickupAppearedEventHandler	OnPickupAppeared;

	/// <summary>
	/// Collection passes both the pickup and the pet that collected it. OnPickupAppeared passes
	/// only the pickup.
	/// </summary>
	public delegate void	PickupCollectedEventHandler ( Pickup pickup, Pet pet );
	public static event		PickupCollectedEventHandler	OnPickupCollected;

	public delegate void	AimingStartedEventHandler ( Pet pet );
	public static event		AimingStartedEventHandler	OnAimingStarted;

	/// <summary>
	/// Aiming reports abortion as a flag on one end event, while attacks use a separate aborted
	/// event. Handlers must check the flag to tell the two outcomes apart.
	/// </summary>
	public delegate void	AimingEndedEventHandler ( Pet pet, bool aborted );
	public static event		AimingEndedEventHandler	OnAimingEnded;

	/// <summary>
	/// Only the new rank is passed. A handler that needs the size of the increase must keep the
	/// previous rank itself.
	/// </summary>
	public delegate void PlayerRankIncreasedEventHandler(int newRank);
	public static event PlayerRankIncreasedEventHandler OnPlayerRankIncreased;

	public delegate void MissionActivatedEventHandler(Mission mission);
	public static event MissionActivatedEventHandler OnMissionActivated;

	public delegate void MissionCompletedEventHandler(Mission mission);
	public static event MissionCompletedEventHandler OnMissionCompleted;

	/// <summary>
	/// The tutorial events split into sequence-level start and end events and five message-level
	/// events. Every message event passes the TutorialMessage whose state changed.
	/// </summary>
	public delegate void TutorialSequenceStartedEventHandler(TutorialSequence sequence);
	public static event TutorialSequenceStartedEventHandler OnTutorialSequenceStarted;

	public delegate void TutorialSequenceEndedEventHandler(TutorialSequence sequence);
	public static event TutorialSequenceEndedEventHandler OnTutorialSequenceEnded;

	public delegate void TutorialMessageShownEventHandler(TutorialMessage message);
	public static event TutorialMessageShownEventHandler OnTutorialMessageShown;

	public delegate void TutorialMessageHiddenEventHandler(TutorialMessage message);
	public static event TutorialMessageHiddenEventHandler OnTutorialMessageHidden;
	
	public delegate void TutorialMessagePausedEventHandler(TutorialMessage message);
	public static event TutorialMessagePausedEventHandler OnTutorialMessagePaused;

	public delegate void TutorialMessageResumedEventHandler(TutorialMessage message);
	public static event TutorialMessageResumedEventHandler OnTutorialMessageResumed;

	public delegate void TutorialMessageResetEventHandler(TutorialMessage message);
	public static event TutorialMessageResetEventHandler OnTutorialMessageReset;

	/// <summary>
	/// The gate is identified by a bare string, so handlers must compare it against the same
	/// strings the raising code uses.
	/// </summary>
	public delegate void	ProgressGateChangedEventHandler ( string gate );
	public static event		ProgressGateChangedEventHandler	OnProgressGateChanged;

	public delegate void MenuScreenShownEventHandler ( MenuScreen screen );
	public static event MenuScreenShownEventHandler OnMenuScreenShown;

	public delegate void MenuScreenHiddenEventHandler ( MenuScreen screen );
	public static event MenuScreenHiddenEventHandler OnMenuScreenHidden;

	public delegate void MenuScreenTransitionStartedEventHandler ( MenuScreen screen );
	public static event MenuScreenTransitionStartedEventHandler OnMenuScreenTransitionStarted;

	public delegate void MenuScreenTransitionEndedEventHandler ( MenuScreen screen );
	public static event MenuScreenTransitionEndedEventHandler OnMenuScreenTransitionEnded;

	/// <summary>
	/// Button presses are identified by the screen plus a button-name string. No enumeration limits
	/// the names, so a mismatch in spelling between the raising code and a handler fails silently.
	/// </summary>
	public delegate void	MenuButtonPressedEventHandler ( MenuScreen screen, string buttonName );
	public static event		MenuButtonPressedEventHandler	OnMenuButtonPressed;

	public delegate void PopupShownEventHandler(PopupBase popup);
	public static event PopupShownEventHandler OnPopupShown;
	
	public delegate void PopupHiddenEventHandler(PopupBase popup);
	public static event PopupHiddenEventHandler OnPopupHidden;

	public delegate void	PopupButtonPressedEventHandler ( PopupBase popup, string buttonName );
	public static event		PopupButtonPressedEventHandler	OnPopupButtonPressed;

	public delegate void	RosterPetSelectedEventHandler ( string id );
	public static event		RosterPetSelectedEventHandler	OnRosterPetSelected;

	/// <summary>
	/// The pet id, slot number and RewardProperties.Source value are forwarded unchanged; the slot
	/// is not range-checked here.
	/// </summary>
	public delegate void	RosterPetAddedEventHandler ( string petID, int slotID, RewardProperties.Source source );
	public static event		RosterPetAddedEventHandler	OnRosterPetAdded;

	public delegate void	TeamPetsSwappedEventHandler ();
	public static event		TeamPetsSwappedEventHandler	OnTeamPetsSwapped;

	/// <summary>
	/// The firstTime flag lets handlers run one-off work only on the first connection, as the
	/// raising code reports it.
	/// </summary>
	public delegate void	FacebookConnectEventHandler ( bool firstTime );
	public static event		FacebookConnectEventHandler	OnFacebookConnect;

	public delegate void	ConnectingOverlayHiddenEventHandler ();
	public static event		ConnectingOverlayHiddenEventHandler	OnConnectingOverlayHidden;

	/// <summary>
	/// Tracking started, available and expired are separate events, each passing the same
	/// TargetedOffer type.
	/// </summary>
	public delegate void	TargetedOfferStartedTrackingEventHandler(TargetedOffer targetedOffer);
	public static event		TargetedOfferStartedTrackingEventHandler	OnTargetedOfferStartedTracking;

	public delegate void	TargetedOfferBecameAvailableEventHandler(TargetedOffer targetedOffer);
	public static event		TargetedOfferBecameAvailableEventHandler	OnTargetedOfferBecameAvailable;

	public delegate void	TargetedOfferExpiredEventHandler(TargetedOffer targetedOffer);
	public static event		TargetedOfferExpiredEventHandler	OnTargetedOfferExpired;

	/// <summary>
	/// Only the new language id is passed, not the previous one.
	/// </summary>
	public delegate void LanguageChangedEventHandler(string newLanguageID);
	public static event LanguageChangedEventHandler OnLanguageChanged;
	#endregion Events

	#region Methods
	/// <summary>
	/// The null test is required because an event with no handlers is a null delegate, and invoking
	/// null throws a NullReferenceException. With handlers attached, the call runs each one in
	/// subscription order and returns only after the last one finishes.
	/// </summary>
	public static void RaiseOnManagersInitialized ()
	{
		if ( OnManagersInitialized != null )
		{
			OnManagersInitialized ();
		}
	}

	/// <summary>
	/// A handler that throws stops this call. For example, with handlers A, B and C subscribed in
	/// that order, if B throws then A has already run, C is skipped, and the exception propagates
	/// to whoever called RaiseOnProfileLoaded.
	/// </summary>
	public static void RaiseOnProfileLoaded ()
	{
		if ( OnProfileLoaded != null )
		{
			OnProfileLoaded ();
		}
	}

	public static void RaiseOnProfileLoadError ()
	{
		if ( OnProfileLoadError != null )
		{
			OnProfileLoadError ();
		}
	}

	public static void RaiseOnProfileSaved ()
	{
		if ( OnProfileSaved != null )
		{
			OnProfileSaved ();
		}
	}

	public static void RaiseOnProfileSaveError ()
	{
		if ( OnProfileSaveError != null )
		{
			OnProfileSaveError ();
		}
	}

	public static void RaiseOnGamePaused ()
	{
		if ( OnGamePaused != null )
		{
			OnGamePaused ();
		}
	}

	public static void RaiseOnGameResumed ()
	{
		if ( OnGameResumed != null )
		{
			OnGameResumed ();
		}
	}

	/// <summary>
	/// A delegate is immutable, so this call runs the invocation list that existed when the field
	/// was read. A handler that removes itself or another handler during the call does not stop
	/// handlers later in that list from running. A handler added during the call runs only from the
	/// next raise.
	/// </summary>
	public static void RaiseOnLevelUnlocked ( string id )
	{
		if ( OnLevelUnlocked != null )
		{
			OnLevelUnlocked ( id );
		}
	}

	public static void RaiseOnRegionUnlocked ( string id )
	{
		if ( OnRegionUnlocked != null )
		{
			OnRegionUnlocked ( id );
		}
	}

	public static void RaiseOnGachaUsed(string id, int count, bool freeActivation)
	{
		if (OnGachaUsed != null)
		{
			OnGachaUsed(id, count, freeActivation);
		}
	}

	public static void RaiseOnGachaMachineActivated()
	{
		if (OnGachaMachineActivated != null)
		{
			OnGachaMachineActivated();
		}
	}

	public static void RaiseOnPetRewardSpotlightShown(MenuPetRewardSpotlight spotlight)
	{
		if (OnPetRewardSpotlightShown != null)
		{
			OnPetRewardSpotlightShown(spotlight);
		}
	}

	public static void RaiseOnPetRewardSpotlightHidden(MenuPetRewardSpotlight spotlight)
	{
		if (OnPetRewardSpotlightHidden != null)
		{
			OnPetRewardSpotlightHidden(spotlight);
		}
	}

	public static void RaiseOnDailyBonusConsumed ( int index )
	{
		if ( OnDailyBonusConsumed != null )
		{
			OnDailyBonusConsumed ( index );
		}
	}

	/// <summary>
	/// The list reference goes out unchanged: a null list reaches handlers as null, and an empty
	/// list is still delivered rather than filtered out.
	/// </summary>
	public static void RaiseOnGiftSent ( List<string> friendId )
	{
		if ( OnGiftSent != null )
		{
			OnGiftSent ( friendId );
		}
	}

	public static void RaiseOnEvolutionMaterialGained ( string id )
	{
		if ( OnEvolutionMaterialGained != null )
		{
			OnEvolutionMaterialGained ( id );
		}
	}

	public static void RaiseOnEvolutionMaterialCrafted ( string id )
	{
		if ( OnEvolutionMaterialCrafted != null )
		{
			OnEvolutionMaterialCrafted ( id );
		}
	}

	public static void RaiseOnLevelLoadingStarted()
	{
		if (OnLevelLoadingStarted != null)
		{
			OnLevelLoadingStarted();
		}
	}

	public static void RaiseOnLevelUnloadingStarted()
	{
		if (OnLevelUnloadingStarted != null)
		{
			OnLevelUnloadingStarted();
		}
	}

	/// <summary>
	/// Handlers run synchronously inside this call. Slow work in any level-start handler therefore
	/// delays the code that raised the event until every handler returns.
	/// </summary>
	public static void RaiseOnLevelStarted(Level level)
	{
		if (OnLevelStarted != null)
		{
			OnLevelStarted(level);
		}
	}

	public static void RaiseOnLevelEnded(Level level)
	{
		if (OnLevelEnded != null)
		{
			OnLevelEnded(level);
		}
	}

	public static void RaiseOnLevelAborted(Level level)
	{
		if (OnLevelAborted != null)
		{
			OnLevelAborted(level);
		}
	}

	public static void RaiseOnLevelIntroEnded(Level level)
	{
		if (OnLevelIntroEnded != null)
		{
			OnLevelIntroEnded(level);
		}
	}

	public static void RaiseOnLevelWaveTransitionPanningStarted(Level level, int nextWave)
	{
		if (OnLevelWaveTransitionPanningStarted != null)
		{
			OnLevelWaveTransitionPanningStarted(level, nextWave);
		}
	}

	public static void RaiseOnLevelWaveTransitionPanningEnded(Level level, int nextWave)
	{
		if (OnLevelWaveTransitionPanningEnded != null)
		{
			OnLevelWaveTransitionPanningEnded(level, nextWave);
		}
	}

	/// <summary>
	/// The index and boss flag pass through without validation; a negative index reaches handlers
	/// as given.
	/// </summary>
	public static void RaiseOnLevelWaveStarted(Level level, int index, bool boss)
	{
		if (OnLevelWaveStarted != null)
		{
			OnLevelWaveStarted(level, index, boss);
		}
	}

	public static void RaiseOnLevelWaveEnded(Level level, int index)
	{
		if (OnLevelWaveEnded != null)
		{
			OnLevelWaveEnded(level, index);
		}
	}

	public static void RaiseOnLevelTurnStarted(Level level, Character.Side side, bool willPetAttack)
	{
		if (OnLevelTurnStarted != null)
		{
			OnLevelTurnStarted(level, side, willPetAttack);
		}
	}

	public static void RaiseOnLevelTurnEnded(Level level, Character.Side side)
	{
		if (OnLevelTurnEnded != null)
		{
			OnLevelTurnEnded(level, side);
		}
	}

	public static void RaiseOnLevelWon ( Level level )
	{
		if ( OnLevelWon != null )
		{
			OnLevelWon ( level );
		}
	}

	public static void RaiseOnLevelLost ( Level level )
	{
		if ( OnLevelLost != null )
		{
			OnLevelLost ( level );
		}
	}

	public static void RaiseOnLevelPlayerDied(Level level)
	{
		if (OnLevelPlayerDied != null)
		{
			OnLevelPlayerDied(level);
		}
	}

	public static void RaiseOnLevelPlayerRevived(Level level)
	{
		if (OnLevelPlayerRevived != null)
		{
			OnLevelPlayerRevived(level);
		}
	}

	public static void RaiseOnLevelBossIntroStarted(Level level)
	{
		if (OnLevelBossIntroStarted != null)
		{
			OnLevelBossIntroStarted(level);
		}
	}

	public static void RaiseOnPetActivated ( Pet pet )
	{
		if ( OnPetActivated != null )
		{
			OnPetActivated ( pet );
		}
	}
	
	public static void RaiseOnPetLaunched ( Pet pet )
	{
		if ( OnPetLaunched != null )
		{
			OnPetLaunched ( pet );
		}
	}
	
	public static void RaiseOnPetCoasting ( Pet pet )
	{
		if ( OnPetCoasting != null )
		{
			OnPetCoasting ( pet );
		}
	}
	
	public static void RaiseOnPetStopped ( Pet pet )
	{
		if ( OnPetStopped != null )
		{
			OnPetStopped ( pet );
		}
	}

	public static void RaiseOnPetAllyAssist ( Pet pet, Pet ally, int count, int mana )
	{
		if ( OnPetAllyAssist != null )
		{
			OnPetAllyAssist ( pet, ally, count, mana );
		}
	}

	/// <summary>
	/// The three floats are forwarded in the same order as the delegate's parameters. Swapping the
	/// arguments here would silently give handlers the wrong modifier, since all three have the
	/// same type.
	/// </summary>
	public static void RaiseOnPetHit (	Pet pet, 
											Character attacker, 
											float damage, 
											float elementalDamageModifier,
											float leaderSkillDamageModifier )
	{
		if ( OnPetHit != null )
		{
			OnPetHit ( pet, attacker, damage, elementalDamageModifier, leaderSkillDamageModifier );
		}
	}

	public static void RaiseOnPetHealed ( Pet pet, float hitPoints )
	{
		if ( OnPetHealed != null )
		{
			OnPetHealed ( pet, hitPoints );
		}
	}

	public static void RaiseOnPetAttacked ( Pet pet,
											bool special,
											bool piercing,
											int comboCount	)
	{
		if ( OnPetAttacked != null )
		{
			OnPetAttacked ( pet, special, piercing, comboCount );
		}
	}

	/// <summary>
	/// This raise is independent of RaiseOnPetAttacked. Calling one does not trigger the other, so
	/// listeners that need both must subscribe to both events.
	/// </summary>
	public static void RaiseOnPetAttackedPredicted ( Pet pet,
													bool special,
													int comboCount	)
	{
		if ( OnPetAttackedPredicted != null )
		{
			OnPetAttackedPredicted ( pet, special, comboCount );
		}
	}

	public static void RaiseOnPetSpecialAttackArmed ( Pet pet )
	{
		if ( OnPetSpecialAttackArmed != null )
		{
			OnPetSpecialAttackArmed ( pet );
		}
	}

	public static void RaiseOnPetEvolved ( string previousPetId, string currentPetId )
	{
		if ( OnPetEvolved != null )
		{
			OnPetEvolved ( previousPetId, currentPetId );
		}
	}

	public static void RaiseOnPetLevelIncreased ( string petId )
	{
		if ( OnPetLevelIncreased != null )
		{
			OnPetLevelIncreased ( petId );
		}
	}

	public static void RaiseOnEnemyEntered(Enemy enemy, bool boss)
	{
		if (OnEnemyEntered != null)
		{
			OnEnemyEntered(enemy, boss);
		}
	}

	public static void RaiseOnEnemyExited(Enemy enemy, bool boss)
	{
		if (OnEnemyExited != null)
		{
			OnEnemyExited(enemy, boss);
		}
	}

	/// <summary>
	/// Six arguments are forwarded, four of them floats of the same type. The order must match the
	/// EnemyHitEventHandler declaration exactly, because a mix-up between modifiers would still
	/// compile.
	/// </summary>
	public static void RaiseOnEnemyHit(	Enemy enemy,
											Character attacker,
											float damage,
											float elementalDamageModifier,
											float leaderSkillDamageModifier,
											float criticalHitDamageModifier)
	{
		if (OnEnemyHit != null)
		{
			OnEnemyHit(enemy, attacker, damage, elementalDamageModifier, leaderSkillDamageModifier, criticalHitDamageModifier);
		}
	}

	public static void RaiseOnEnemyDied(Enemy enemy)
	{
		if (OnEnemyDied != null)
		{
			OnEnemyDied(enemy);
		}
	}

	public static void RaiseOnBossDeathAnimationFinished(Enemy boss)
	{
		if (OnBossDeathAnimationFinished != null)
		{
			OnBossDeathAnimationFinished(boss);
		}
	}

	public static void RaiseOnAttackStarted(Attack attack, Character attacker)
	{
		if (OnAttackStarted != null)
		{
			OnAttackStarted(attack, attacker);
		}
	}

	/// <summary>
	/// The damage value here is whatever the caller passes. No handler receives a total built up
	/// over several calls unless it adds the values itself.
	/// </summary>
	public static void RaiseOnAttackExecuted(Attack attack, Character attacker, float damage)
	{
		if (OnAttackExecuted != null)
		{
			OnAttackExecuted(attack, attacker, damage);
		}
	}

	public static void RaiseOnAttackEnded(Attack attack, Character attacker)
	{
		if (OnAttackEnded != null)
		{
			OnAttackEnded(attack, attacker);
		}
	}

	public static void RaiseOnAttackAborted(Attack attack, Character attacker)
	{
		if (OnAttackAborted != null)
		{
			OnAttackAborted(attack, attacker);
		}
	}

	public static void RaiseOnPickupAppeared ( Pickup pickup )
	{
		if ( OnPickupAppeared != null )
		{
			OnPickupAppeared ( pickup );
		}
	}

	public static void RaiseOnPickupCollected ( Pickup pickup, Pet pet )
	{
		if ( OnPickupCollected != null )
		{
			OnPickupCollected ( pickup, pet );
		}
	}

	public static void RaiseOnAimingStarted ( Pet pet )
	{
		if ( OnAimingStarted != null )
		{
			OnAimingStarted ( pet );
		}
	}

	/// <summary>
	/// One raise reports both normal and aborted aiming, so handlers must branch on the aborted
	/// flag instead of subscribing to a second event.
	/// </summary>
	public static void RaiseOnAimingEnded(Pet pet, bool aborted)
	{
		if (OnAimingEnded != null)
		{
			OnAimingEnded(pet, aborted);
		}
	}

	public static void RaiseOnPlayerRankIncreased(int newRank)
	{
		if (OnPlayerRankIncreased != null)
		{
			OnPlayerRankIncreased(newRank);
		}
	}

	public static void RaiseOnMissionActivated(Mission mission)
	{
		if (OnMissionActivated != null)
		{
			OnMissionActivated(mission);
		}
	}

	public static void RaiseOnMissionCompleted(Mission mission)
	{
		if (OnMissionCompleted != null)
		{
			OnMissionCompleted(mission);
		}
	}

	public static void RaiseOnTutorialSequenceStarted(TutorialSequence sequence)
	{
		if (OnTutorialSequenceStarted != null)
		{
			OnTutorialSequenceStarted(sequence);
		}
	}

	public static void RaiseOnTutorialSequenceEnded(TutorialSequence sequence)
	{
		if (OnTutorialSequenceEnded != null)
		{
			OnTutorialSequenceEnded(sequence);
		}
	}

	public static void RaiseOnTutorialMessageShown(TutorialMessage message)
	{
		if (OnTutorialMessageShown != null)
		{
			OnTutorialMessageShown(message);
		}
	}

	public static void RaiseOnTutorialMessageHidden(TutorialMessage message)
	{
		if (OnTutorialMessageHidden != null)
		{
			OnTutorialMessageHidden(message);
		}
	}

	public static void RaiseOnTutorialMessagePaused(TutorialMessage message)
	{
		if (OnTutorialMessagePaused != null)
		{
			OnTutorialMessagePaused(message);
		}
	}

	public static void RaiseOnTutorialMessageResumed(TutorialMessage message)
	{
		if (OnTutorialMessageResumed != null)
		{
			OnTutorialMessageResumed(message);
		}
	}

	public static void RaiseOnTutorialMessageReset(TutorialMessage message)
	{
		if (OnTutorialMessageReset != null)
		{
			OnTutorialMessageReset(message);
		}
	}

	/// <summary>
	/// A null or empty gate string is delivered to handlers as is. Any checks on the gate name
	/// belong in the handlers.
	/// </summary>
	public static void RaiseOnProgressGateChanged ( string gate )
	{
		if ( OnProgressGateChanged != null )
		{
			OnProgressGateChanged ( gate );
		}
	}

	public static void RaiseOnMenuScreenShown(MenuScreen screen)
	{
		if (OnMenuScreenShown != null)
		{
			OnMenuScreenShown(screen);
		}
	}

	public static void RaiseOnMenuScreenHidden(MenuScreen screen)
	{
		if (OnMenuScreenHidden != null)
		{
			OnMenuScreenHidden(screen);
		}
	}

	public static void RaiseOnMenuScreenTransitionStarted(MenuScreen screen)
	{
		if (OnMenuScreenTransitionStarted != null)
		{
			OnMenuScreenTransitionStarted(screen);
		}
	}

	public static void RaiseOnMenuScreenTransitionEnded(MenuScreen screen)
	{
		if (OnMenuScreenTransitionEnded != null)
		{
			OnMenuScreenTransitionEnded(screen);
		}
	}

	/// <summary>
	/// The button name is compared by handlers, not here. This method forwards any string,
	/// including null, unchanged.
	/// </summary>
	public static void RaiseOnMenuButtonPressed ( MenuScreen screen, string buttonName )
	{
		if ( OnMenuButtonPressed != null )
		{
			OnMenuButtonPressed ( screen, buttonName );
		}
	}

	public static void RaiseOnPopupShown(PopupBase popup)
	{
		if (OnPopupShown != null)
		{
			OnPopupShown(popup);
		}
	}

	public static void RaiseOnPopupHidden(PopupBase popup)
	{
		if (OnPopupHidden != null)
		{
			OnPopupHidden(popup);
		}
	}

	public static void RaiseOnPopupButtonPressed ( PopupBase popup, string buttonName )
	{
		if ( OnPopupButtonPressed != null )
		{
			OnPopupButtonPressed ( popup, buttonName );
		}
	}

	public static void RaiseOnRosterPetSelected ( string id )
	{
		if ( OnRosterPetSelected != null )
		{
			OnRosterPetSelected ( id );
		}
	}

	/// <summary>
	/// The source value is forwarded without a check that it is a defined member of
	/// RewardProperties.Source.
	/// </summary>
	public static void RaiseOnRosterPetAdded ( string petID, int slotID, RewardProperties.Source source )
	{
		if ( OnRosterPetAdded != null )
		{
			OnRosterPetAdded ( petID, slotID, source );
		}
	}

	public static void RaiseOnTeamPetsSwapped ()
	{
		if ( OnTeamPetsSwapped != null )
		{
			OnTeamPetsSwapped ();
		}
	}

	/// <summary>
	/// Handlers run in subscription order, so if one handler's first-time work depends on
	/// another's, the dependent one must subscribe later.
	/// </summary>
	public static void RaiseOnFacebookConnect ( bool firstTime )
	{
		if ( OnFacebookConnect != null )
		{
			OnFacebookConnect ( firstTime );
		}
	}

	public static void RaiseOnConnectingOverlayHidden ()
	{
		if ( OnConnectingOverlayHidden != null )
		{
			OnConnectingOverlayHidden ();
		}
	}

	public static void RaiseOnTargetedOfferStartedTracking(TargetedOffer targetedOffer)
	{
		if (OnTargetedOfferStartedTracking != null)
		{
			OnTargetedOfferStartedTracking(targetedOffer);
		}
	}

	public static void RaiseOnTargetedOfferBecameAvailable(TargetedOffer targetedOffer)
	{
		if (OnTargetedOfferBecameAvailable != null)
		{
			OnTargetedOfferBecameAvailable(targetedOffer);
		}
	}

	public static void RaiseOnTargetedOfferExpired(TargetedOffer targetedOffer)
	{
		if (OnTargetedOfferExpired != null)
		{
			OnTargetedOfferExpired(targetedOffer);
		}
	}

	/// <summary>
	/// Handlers that refresh text on a language change all run inside this call, before the caller
	/// continues with whatever follows the change.
	/// </summary>
	public static void RaiseOnLanguageChanged(string newLanguageID)
	{
		if (OnLanguageChanged != null)
		{
			OnLanguageChanged(newLanguageID);
		}
	}
	#endregion Methods
}
