/*
 * Exposes the audio tuning values and FMOD event references held in the AudioManager's
 * GeneralAudioConfig as static read-only properties, so gameplay code can name a sound without
 * holding the manager. Every property is an expression body that goes through the private
 * AudioConfig accessor, which fetches Singleton<AudioManager>.Instance's config on each read.
 * Nothing is cached, so replacing the manager or its config changes what later reads return. The
 * manager and its config must exist before the first read, and no property checks an event for
 * IsNull; that is left to the code that plays it.
 */
namespace Solbevio.Audio
{
    public static class SFX
    {
        /// <summary>
        /// This is looked up on every access rather than stored in a static field, so there is no
        /// static initialisation order to manage, but each read costs one singleton lookup. If
        /// Instance or its AudioConfig is null at that moment, the read throws
        /// NullReferenceException.
        /// </summary>
        static GeneralAudioConfig AudioConfig => Utilities.Singleton<AudioManager>.Instance.AudioConfig;

        //SFX
        public static float  Delay                         => AudioConfig.SolbevioAudioChance;
        /// <summary>
        /// Both flags are read at call time, so a change in the config applies to the next pick-up
        /// or drop with no reset needed here.
        /// </summary>
        public static bool   ShouldPlayCardSoundOnPickUp   => AudioConfig.ShouldPlayCardSoundOnPickUp;
        public static bool   ShouldPlayCardSoundOnDrop     => AudioConfig.ShouldPlayCardSoundOnDrop;
        /// <summary>
        /// These percent values pass through unchanged, with no clamping or unit conversion here,
        /// so callers must handle whatever range the config stores.
        /// </summary>
        public static float  DecreaseRadioNotifPercent     => AudioConfig.DecreaseRadioNotifPercent;
        public static float  MinRadioNotifPercent          => AudioConfig.MinRadioNotifPercent;
        /// <summary>
        /// Like the other tuning values, this one is re-read on every access, so a change to the
        /// config object is seen by the next read.
        /// </summary>
        public static float  PercentToPlayStackaSoundEachAttack => AudioConfig.PercentToPlayStackaSoundEachAttack;

        // Booster pack
        public static FMODUnity.EventReference BoosterPackBuy => AudioConfig.BoosterPackBuy;
        public static FMODUnity.EventReference BoosterPack    => AudioConfig.BoosterPack;
        // Card
        public static FMODUnity.EventReference LockCard       => AudioConfig.LockCard;
        public static FMODUnity.EventReference CardDrop       => AudioConfig.CardDrop;
        public static FMODUnity.EventReference CardAppear     => AudioConfig.CardAppear;
        public static FMODUnity.EventReference CardPickUp     => AudioConfig.CardPickUp;
        public static FMODUnity.EventReference CardSell       => AudioConfig.CardSell;

        public static FMODUnity.EventReference ShinyAppear     => AudioConfig.ShinyAppear;
        public static FMODUnity.EventReference FoilAppear      => AudioConfig.FoilAppear;
        // Freeze
        public static FMODUnity.EventReference FreezeCard     => AudioConfig.FreezeCard;
        public static FMODUnity.EventReference CrackFreeze    => AudioConfig.CrackFreeze;
        public static FMODUnity.EventReference BreakFreeze    => AudioConfig.BreakFreeze;
        public static FMODUnity.EventReference ThunderStrike => AudioConfig.ThunderStrike;
        //Tent
        public static FMODUnity.EventReference TentOpen       => AudioConfig.TentOpen;
        public static FMODUnity.EventReference TentOpenUI     => AudioConfig.TentOpenUI;
        public static FMODUnity.EventReference TentClose      => AudioConfig.TentClose;
        public static FMODUnity.EventReference TentCloseUI    => AudioConfig.TentCloseUI;
        public static FMODUnity.EventReference TentPickUp     => AudioConfig.TentPickUp;
        public static FMODUnity.EventReference TentDrop       => AudioConfig.TentDrop;
        public static FMODUnity.EventReference TentInsert     => AudioConfig.TentInsert;
        public static FMODUnity.EventReference SetSolbevioFree => AudioConfig.SetSolbevioFree;
        //Compass
        public static FMODUnity.EventReference CompassClickOpen => AudioConfig.CompassClickOpen;
        public static FMODUnity.EventReference CompassOpen      => AudioConfig.CompassOpen;
        public static FMODUnity.EventReference CompassClickClosed => AudioConfig.CompassClickClosed;
        public static FMODUnity.EventReference CompassClose       => AudioConfig.CompassClose;
        //Backpack
        public static FMODUnity.EventReference AddRemoveFromBackpack => AudioConfig.AddRemoveFromBackpack;
        //Notif
        public static FMODUnity.EventReference GymWonNotif    => AudioConfig.GymWonNotif;
        public static FMODUnity.EventReference StackaDefeatedNotif    => AudioConfig.StackaDefeatedNotif;
        public static FMODUnity.EventReference BattleWonNotif    => AudioConfig.BattleWonNotif;
        public static FMODUnity.EventReference BattleLostNotif    => AudioConfig.BattleLostNotif;
        public static FMODUnity.EventReference DayStartNotif    => AudioConfig.DayStartNotif;
        public static FMODUnity.EventReference NightStartNotif    => AudioConfig.NightStartNotif;
        public static FMODUnity.EventReference LevelUpNotif    => AudioConfig.LevelUpNotif;
        public static FMODUnity.EventReference TaskFinishedNotif    => AudioConfig.TaskFinishedNotif;
        public static FMODUnity.EventReference StartTrainerBattleNotif => AudioConfig.StartTrainerBattleNotif;

        public static FMODUnity.EventReference Save              => AudioConfig.Save;
        public static FMODUnity.EventReference FollowRoute       => AudioConfig.FollowRoute;
        public static FMODUnity.EventReference RouteSelect       => AudioConfig.RouteSelect;
        public static FMODUnity.EventReference CannotFollowRoute => AudioConfig.CannotFollowRoute;
        public static FMODUnity.EventReference RouteUnlock       => AudioConfig.RouteUnlock;
        public static FMODUnity.EventReference BlockerRemoved    => AudioConfig.BlockerRemoved;
        /// <summary>
        /// The public name differs from the config field here: OpenCloseMap reads OpenMap, so
        /// searching the config for OpenCloseMap finds nothing.
        /// </summary>
        public static FMODUnity.EventReference OpenCloseMap      => AudioConfig.OpenMap;
        public static FMODUnity.EventReference StackpediaNewCapture => AudioConfig.StackpediaNewCapture;
        //Map
        public static FMODUnity.EventReference SootRouteAppear     => AudioConfig.SootAppearMap;
        public static FMODUnity.EventReference CharAppearMap     => AudioConfig.CharAppearMap;
        public static FMODUnity.EventReference CharDisappearMap  => AudioConfig.CharDisappearMap;

        public static FMODUnity.EventReference Heal        => AudioConfig.Heal;
        public static FMODUnity.EventReference Ressurect   => AudioConfig.Ressurect;
        public static FMODUnity.EventReference Coin        => AudioConfig.Coin;
        public static FMODUnity.EventReference RockSlideShort => AudioConfig.RockSlideShort;
        //Battle
        public static FMODUnity.EventReference AbilityLearn  => AudioConfig.AbilityLearn;
        public static FMODUnity.EventReference AbilityUse    => AudioConfig.AbilityUse;
        public static FMODUnity.EventReference ExpGain       => AudioConfig.ExpGain;
        public static FMODUnity.EventReference SootRiftEffect       => AudioConfig.SootRiftEffect;
        //Attack
        public static FMODUnity.EventReference CriticalAttack => AudioConfig.CriticalAttack;
        public static FMODUnity.EventReference Buff           => AudioConfig.Buff;
        public static FMODUnity.EventReference Debuff         => AudioConfig.Debuff;
        //Attack Aether
        public static FMODUnity.EventReference AttackAetherNormal => AudioConfig.AttackAetherNormal;
        public static FMODUnity.EventReference AttackAetherStrong => AudioConfig.AttackAetherStrong;
        public static FMODUnity.EventReference AttackAetherWeak   => AudioConfig.AttackAetherWeak;
        //Attack Fire
        public static FMODUnity.EventReference AttackFireNormal => AudioConfig.AttackFireNormal;
        public static FMODUnity.EventReference AttackFireStrong => AudioConfig.AttackFireStrong;
        public static FMODUnity.EventReference AttackFireWeak   => AudioConfig.AttackFireWeak;
        //Attack Neutral
        public static FMODUnity.EventReference AttackNeutralNormal => AudioConfig.AttackNeutralNormal;
        public static FMODUnity.EventReference AttackNeutralStrong => AudioConfig.AttackNeutralStrong;
        public static FMODUnity.EventReference AttackNeutralWeak   => AudioConfig.AttackNeutralWeak;
        //Attack Plant
        public static FMODUnity.EventReference AttackPlantNormal => AudioConfig.AttackPlantNormal;
        public static FMODUnity.EventReference AttackPlantStrong => AudioConfig.AttackPlantStrong;
        public static FMODUnity.EventReference AttackPlantWeak   => AudioConfig.AttackPlantWeak;
        //Attack Rock
        public static FMODUnity.EventReference AttackRockNormal => AudioConfig.AttackRockNormal;
        public static FMODUnity.EventReference AttackRockStrong => AudioConfig.AttackRockStrong;
        public static FMODUnity.EventReference AttackRockWeak   => AudioConfig.AttackRockWeak;
        //Attack Thunder
        public static FMODUnity.EventReference AttackThunderNormal => AudioConfig.AttackThunderNormal;
        public static FMODUnity.EventReference AttackThunderStrong => AudioConfig.AttackThunderStrong;
        public static FMODUnity.EventReference AttackThunderWeak   => AudioConfig.AttackThunderWeak;
        //Attack Water
        public static FMODUnity.EventReference AttackWaterNormal => AudioConfig.AttackWaterNormal;
        public static FMODUnity.EventReference AttackWaterStrong => AudioConfig.AttackWaterStrong;
        public static FMODUnity.EventReference AttackWaterWeak   => AudioConfig.AttackWaterWeak;
        //Attack Soot
        public static FMODUnity.EventReference AttackSootNormal => AudioConfig.AttackSootNormal;
        public static FMODUnity.EventReference AttackSootStrong => AudioConfig.AttackSootStrong;
        public static FMODUnity.EventReference AttackSootWeak   => AudioConfig.AttackSootWeak;
    }
}
