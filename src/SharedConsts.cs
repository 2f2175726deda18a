/*
 * Collects constants and enums shared across the program: header names, store and app-page links,
 * sentinel ids, server response codes, test groups, account restriction reasons and types,
 * animation names with a time table, battle timing values, and image suffixes and folder names.
 * CommonAnimTime and defaultAttackTime are static fields rather than constants, so they can change
 * at run time.
 */
using System;
using System.Collections.Generic;

public class SharedConsts
{
    public const string HEADER_SERVER_RESPONSE = "x-SRC";
    public const string HEADER_DATA_INTEGRITY = "x-DI";
    public const string HEADER_DATA_LENGTH = "x-DL";
    public const string HEADER_SERVER_VERSION = "x-SV";

    //Магазины для тестирования апдейта игры (совпадают с данными в FXS)
    public const string APP_STORE_URL = "itms-apps://itunes.apple.com/app/idYOUR_APP_STORE_ID";
    public const string GOOGLE_PLAY_URL = "market://details?id=com.fenbenix.etherlords";
    public const string GOOGLE_PLAY_SERCVICES_URL = "market://details?id=com.google.android.gms";
    public const string FACEBOOK_APP_CENTER_URL = "https://www.facebook.com/Etherlords?_rdr#!/appcenter/YOUR_FACEBOOK_APP_ID";

    public const string APP_PAGE_URL = "https://play.google.com/store/apps/details?id=com.fenbenix.etherlords";

    public const long MAGIC_NUMBER_FOR_TIMESTAMPS = 10000000000;

    public const string ITUNES_TRANSACTION_PRODUCT_ID_FIELD = "product-id";
    public const string ITUNES_TRANSACTION_UNIQUE_ID_FIELD = "unique-identifier";
    public const string GOOGLE_PLAY_TRANSACTION_PRODUCT_ID_FIELD = "productId";

    /// <summary>
    /// Pi/36 radians is 5 degrees.
    /// </summary>
    public const float angleEpsilon = (float) Math.PI / 36;
    public const int maxChanceGen = 101;
    public const int hrs24 = 24 * 60 * 60; // 24 hours in seconds

    public const int MAX_APVP_ENEMY_COUNT = 50;
    public const int ENHANCE_MAX_CREATURES = 8;

    /// <summary>
    /// Valid collection entry ids span 0 to int.MaxValue; the invalid marker -1 lies below that
    /// range.
    /// </summary>
    public const int MAX_COLLECTION_ENTRY_ID = int.MaxValue;
    public const int MIN_COLLECTION_ENTRY_ID = 0;
    public const int INVALID_COLLECTION_ENTRY_ID = -1;

    public const int INVALID_EVOCHAIN_ID = -1;
    public const int INVALID_PLACEHOLDER_ID = -1;

    /// <summary>
    /// The two negative revision markers are distinct: -2 for invalid and -1 for a new entry.
    /// </summary>
    public const int REVISION_INVALID = -2;
    public const int REVISION_NEW = -1;

    public const int INVALID_CELLID = -1;
    /// <summary>
    /// Unsigned ids cannot hold -1, so 0 or 0xffffffff (uint.MaxValue) serve as markers. SYSTEM_ID
    /// shares the value 0 with INVALID_STACKID but belongs to a different kind of id.
    /// </summary>
    public const uint INVALID_STACKID = 0;
    public const int INVALID_CREATURE_ID = -1;
    public const uint INVALID_ABILITY_ID = 0xffffffff;

    public const uint INVALID_CLIENT_ID = 0xffffffff;
    public const uint SYSTEM_ID = 0;

    public enum ServerResponseCodes
    {
        /// <summary>
        /// HostUnreachable is 0, the enum default, so an unset code reads as unreachable; explicit
        /// numbers pin every other code.
        /// </summary>
        HostUnreachable = 0,

        OK = 1,
        InternalError = 2,
        BadPrefix = 3,
        SocialError = 4,
        InvalidSessionId = 5,
        ExpiredSessionId = 6,
        UnknownClientId = 7,
        UsedSocial = 8,
        LogicError = 9,
        WrongChallangeResponse = 10,
        DataCorruption = 11,
        NoData = 12,
        VersionMismatch = 13,
        LowerVersion = 14,
        DataBundleVersionMistmatch = 15,
        DataBundleLowerVersion = 16,
        AuthError = 17,
        Merged = 18,
        Banned = 19,
        BadIP = 20,
        Maintenance = 21,
        NoSeason = 22,
        InvalidClientId = 23
    }

    public enum ABTestGroup
    {
        /// <summary>
        /// With no explicit values, default(ABTestGroup) is A, not NONE.
        /// </summary>
        A,
        B,
        NONE
    }

    public enum EffectReason
    {
        Maintence,
        ChatViolation,
        Cheating,
        BugUsage,
        OSObstruction,
        BillingViolation,
        MultiAccounting,
        UserGeneratedContent,
        Other
    }

    public enum EffectType
    {
        Ban,
        Mute
    };

    public const float MAX_CHANCE_NORMALIZED = 1.0f;
    /// <summary>
    /// Sentinel string standing for an absent version.
    /// </summary>
    public const string EMPTY_VERSION = "emptyversion";

    //Имена анимаций для моделей (юниты, здания и пр)
    public const string ANIM_MOVE = "walk";
    public const string ANIM_DEATH = "death";
    public const string ANIM_IDLE = "idle";
    public const string ANIM_DAMADE = "damage";
    public const string ANIM_VICTORY = "victory";
    public const string ANIM_AGRESSIVEIDLE = "agressive_idle";
    public const string ANIM_SPAWN = "spawn";

    //Таблица времени анимаций для модели.
    //Длинна в секунда для конкретной анимации (если указано время float.MinValue, то мы считаем, что анимация зациклена)
    public static Dictionary<string, float> CommonAnimTime = new Dictionary<string, float>
    {
        {ANIM_MOVE, float.MinValue},
        {ANIM_DEATH, float.MinValue},
        {ANIM_IDLE, float.MinValue},
        {ANIM_DAMADE, float.MinValue},
        {ANIM_VICTORY, float.MinValue},
        {ANIM_AGRESSIVEIDLE, float.MinValue},
        {ANIM_SPAWN, float.MinValue}
    };

    //Время анимации по умолчанию
    public const float defaultAnimationClipTime = 0.5f;

    //Время анимации по умолчанию
    public static float defaultAttackTime = 0.5f;

    //Таймаут показа анимации если есть режим "смерть"
    public const float timeoutVictoryAnimation = 3.0f;

    //Время, через которое должно открываться окно результатов боя
    public const float timeoutBeforeShowBtlResWnd = 3.5f;

    /// <summary>
    /// Negative sentinel marking a time with no limit.
    /// </summary>
    public const int INFINITE_TIME = -1;

    /// <summary>
    /// Each suffix includes its leading dot, so it can be appended directly to a base name.
    /// </summary>
    public const string PVR_IMAGE_POSTFIX = ".pvr";
    public const string ETC_IMAGE_POSTFIX = ".etc";
    public const string SD_IMAGE_POSTFIX = ".sd";
    public const string JPG_IMAGE_POSTFIX = ".jpg";
    public const string PNG_IMAGE_POSTFIX = ".png";
    public const string LZMA_IMAGE_POSTFIX = ".7z";
    

    /// <summary>
    /// ToString on a member yields its lowercase name, for example fbrewards.
    /// </summary>
    public enum ImageFolders
    {
        goods,
        offers,
        events,
        facebook,
        rateus,
        fbrewards,
        googlerewards
    }
}
