/*
 * Defines the value sets used to tag analytics events, such as screen categories, screen names,
 * play modes, settings, run results and ad outcomes. It also provides a static entry point to a
 * single analytics service. Initialize creates that service once and starts it. Prewarm and every
 * dispatch go through Service, so Initialize must run first. Two helpers build the string and enum
 * values that these events carry.
 */
using UnityEngine;
using DeltaDNA;
using GameSparks.Core;
using Purchasing = UnityEngine.Purchasing;

public static class Analytics {
    /// <summary>
    /// ScreenShowRecorder.DispatchScreenShow returns early on NONE, so a show tagged with it never
    /// reaches the service.
    /// </summary>
    public enum ScreenCategory {
        /// <summary>
        /// This is here only for non-screen type dispatches.
        /// </summary>
        NONE,
        GENERAL,
        RUN_START,
        SHOP,
        PLANES,
        SURVIVAL,
        LEVELS,
        TUTORIAL,
        LEADERBOARD,
        REGISTER,
        SETTINGS,
        MISSIONS,
        COMPETITIVE,
        PROFILE
    }

    /// <summary>
    /// Screen names are dispatched as their ToString text, and NONE is filtered by that same text,
    /// so renaming a member changes the string that is sent.
    /// </summary>
    public enum ScreenName {
        NONE,
        LOADING,
        INTRO,
        TITLE,
        MENU,
        SETTINGS,
        SUPPORT,
        SHOP_PURCHASE_PENDING,
        SHOP_PURCHASE_SUCCESS,
        SHOP_PURCHASE_FAILED,
        SHOP_STARTER_PACK_INFO,
        SHOP_SUBSCRIPTION_INFO,
        OVERVIEW,
        BUY,
        START,
        PAUSE,
        UPGRADE_INSPECT,
        UPGRADE_INSPECT_ACTIVE,
        UPGRADES_FULL,
        GAMEPLAY,
        REVIVE_OFFER_AD,
        REVIVE_AD_FAILED,
        REVIVE_OFFER_COIN,
        REVIVE_OFFER_FREE,
        END,
        OUT_OF_FUEL,
        OUT_OF_COINS,
        SELECT_PACK,
        SELECT_LEVEL,
        LEVEL_INFO,
        RENAME_FORM,
        REGISTER_FORM,
        ERROR_INVALID_NAME,
        ERROR_NO_INTERNET,
        SUCCESS,
        OUT_OF_FUEL_SURVIVAL_START,
        OUT_OF_FUEL_SURVIVAL_END,
        OUT_OF_FUEL_LEVEL_PAUSE,
        OUT_OF_FUEL_LEVEL_INFO,
        OUT_OF_FUEL_LEVEL_CRASHED,
        OUT_OF_FUEL_LEVEL_END,
        DAILY,
        ALL_TIME,
        LOCKED,
        NO_INTERNET,
        NOT_REGISTERED,
        CONTROLS_SETTINGS,
        REFUELED,
        CRASHED,
        INVERT_CONTROLS,
        DOUBLE_COINS,
        PUBLISHER_SPLASH,
        CHECKPOINT_START,
        CHECKPOINT_ACTIVATE,
        LOCKED_PACK_REWARD,
        MEDALS_UNLOCKED,
        LOCKED_PLANE,
        REPORT_REWARD,
        REWARD,
        RATE_US,
        PLANE_OFFER,
        FORCE_UPDATE,
        SHOP_OFFER,
        CLOUD_SAVE_CONFLICT,
        CLOUD_SAVE_REMINDER,
        FORFEIT,
        CAREER,
        MATCHMAKING,
        ROUND_END,
        PROMOTION,
        EDIT_TITLE,
        EDIT_AVATAR,
        SEASON_REWARD_LOCKED,
        SEASON_REWARD_PENDING,
        NOT_AUTHENTICATED
    }

    public enum PlayMode {
        TUTORIAL,
        SURVIVAL,
        LEVEL,
        COMPETITIVE
    }

    public enum SettingName {
        MUSIC,
        SFX,
        GHOST,
        INVERSE,
        CONTROL_SLIDER_SIZE,
        CONTROL_SLIDER_SPACING,
        CONTROL_SLIDER_OFFSET,
        CONTROL_SLIDER_POSITION,
        CONTROL_SLIDER_OPACITY
    }

    /// <summary>
    /// GetToggleValue returns only ON or OFF and never DEFAULT.
    /// </summary>
    public enum SettingValue {
        DEFAULT,
        ON,
        OFF
    }

    public enum FuelRefillReason {
        AD,
        LEVEL_UP
    }

    public enum TutorialStep {
        DIVE,
        PULL_UP_IN_WATER,
        GATHER_BOMBS,
        GET_OUT_OF_WATER,
        STABILIZE_TO_FIRES,
        FLUSH
    }

    public enum ItemName {
        FUEL_CAP_INCREASE,
        COINS_DOUBLED,
        REFUEL,
        REVIVE,
        UNLIMITED_FUEL,
        FIRST_REVIVE_FREE
    }

    public enum RunResult {
        FINISH,
        CRASH,
        BURN
    }

    public enum ReviveMethod {
        UPGRADE,
        AD,
        COINS,
        FREE
    }

    public enum AdEndReason {
        REWARD,
        FAILED,
        CLOSED
    }

    /// <summary>
    /// This flag is set before the service is built, so any later Initialize call returns at once,
    /// even if the first attempt threw.
    /// </summary>
    private static bool isInitialized;

    /// <summary>
    /// Stays null until Initialize runs; ScreenShowRecorder's default dispatch action reads it
    /// directly.
    /// </summary>
    public static IAnalyticsService Service { get; private set; }

    public static void Initialize() {
        if (isInitialized) return;
        isInitialized = true;
        Service = new DeltaDNAAnalyticsService();
        Service.Initialize();
    }

    /// <summary>
    /// There is no guard here, so calling this before Initialize dereferences a null Service.
    /// </summary>
    public static void Prewarm() {
        Service.Prewarm();
    }

    /// <summary>
    /// A purchaseLocation of "SHOP" gives "OUT_OF_COINS_SHOP". The result is a plain string rather
    /// than a ScreenName member, which suits the string overload of DispatchScreenShow. A null
    /// location gives "OUT_OF_COINS_".
    /// </summary>
    public static string GetOutOfCoinsScreenName(string purchaseLocation) {
        return "OUT_OF_COINS_" + purchaseLocation;
    }

    public static SettingValue GetToggleValue(bool value) {
        return value ? SettingValue.ON : SettingValue.OFF;
    }
}
