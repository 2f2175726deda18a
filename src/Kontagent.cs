/*
 * Queues analytics events in memory and sends each one as an HTTP GET to a REST endpoint built
 * from a base address and an API key. The static facade builds query strings and routes every call
 * into one private EventManager, which holds five typed event lists. EventManager.Update, driven
 * by the static Update, starts requests and removes finished events. Start must run before
 * anything is sent, because it picks the key, builds the URL and loads saved events. Save writes
 * the unsent queue to the temporary cache folder on pause or quit, and the next Start restores it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using UnityEngine;
using EVDEFEN.Kontagent;
using static Spark;
using Testing;


/// <summary>
/// Static facade: all state lives in static fields, so each call shares one event queue, one cached
/// URL and one started flag.
/// </summary>
public static class Kontagent {

    /// <summary>
    /// Category objects exposed for callers; nothing in this class reads them.
    /// </summary>
    public static readonly CategoryDraftBattle DraftBattle = new CategoryDraftBattle();
    public static readonly CategoryCustomBossBattle CustomBossBattle = new CategoryCustomBossBattle();
    public static readonly MetagameLogCategory MetagameLog = new MetagameLogCategory();
    public static readonly ProgressLogCategory ProgressLog = new ProgressLogCategory();
    public static readonly FusionLogCategory FusionLog = new FusionLogCategory();
    public static readonly BattleLogCategory BattleLog = new BattleLogCategory();
    public static readonly BattleActionLogCategory BattleActionLog = new BattleActionLogCategory();
    public static readonly PassiveAbilityLogCategory PassiveAbilityLog = new PassiveAbilityLogCategory();
    public static readonly PortalLogCategory PortalLog = new PortalLogCategory();
    public static readonly ChestLogCategory ChestLog = new ChestLogCategory();
    public static readonly InterfaceLogCategory InterfaceLog = new InterfaceLogCategory();
    public static readonly ShopLogCategory ShopLog = new ShopLogCategory();
    public static readonly ErrorLogCategory ErrorLog = new ErrorLogCategory();
    public static readonly DataSyncCategory DataSyncLog = new DataSyncCategory();
    public static readonly AssetBundleCategory AssetBundleLog = new AssetBundleCategory();
    public static readonly AdditionalContentLog AdditionalContentLog = new AdditionalContentLog();
    public static readonly ViralityLogCategory ViralityLog = new ViralityLogCategory();

    // The setting GAME_ANALYTICS_URL, where it is set, points both at a stand-in on this machine.
    private static readonly string BASE_API_STRING = Environment.GetEnvironmentVariable("GAME_ANALYTICS_URL") ?? "http://api.geo.kontagent.net/api/v1/";
    /// <summary>
    /// Both base addresses take the same environment variable when it is set, so the TEST and LIVE
    /// server modes then build the same URL.
    /// </summary>
    private static readonly string BASE_API_STRING_TEST = Environment.GetEnvironmentVariable("GAME_ANALYTICS_URL") ?? "http://test-server.kontagent.com/api/v1/";

    /// <summary>
    /// Prefix of every request URL, including the trailing slash; it is rebuilt only by
    /// RebuildUrls, so changes to the key or mode reach requests only through Start or the
    /// serverMode setter.
    /// </summary>
    private static string m_cachedPlatformRestApi;
    private static string m_cachedAllRestApi;
    
    /// <summary>
    /// Called for each request URL and for each send check; it is null until Start runs, so any
    /// request or Update before Start throws.
    /// </summary>
    private static Func<long> GetUserId;

    private static bool m_sendEnabled = true;
    /// <summary>
    /// Sending requires the flag, loaded user stats and a non-cheater user; a cheater is still
    /// allowed while the server mode is TEST.
    /// </summary>
    private static bool SendEnabled {
        get { return m_sendEnabled && (UserData.Stats != null) && (!UserData.Stats.Cheater || (serverMode == KontagentServerMode.TEST)); }
        set { m_sendEnabled = value; }
    }

    /// <summary>
    /// Single file where the unsent queue is saved and later restored.
    /// </summary>
    public static string FullDataPath {
        get { return string.Format("{0}/kontevt.bin", Application.temporaryCachePath); }
    }

    /// <summary>
    /// Stored by Start; nothing shown reads it to change how events are sent.
    /// </summary>
    public enum SendMethod {
        KSM_PLATFORM_ONLY,
        KSM_PLATFORM_AND_ALL
    }

    /// <summary>
    /// Используемый сервер Контагента
    /// </summary>
    public enum KontagentServerMode {
        TEST,
        LIVE
    }

    /// <summary>
    /// Задает режим работы Kontagent
    /// </summary>
    public static KontagentServerMode serverMode {
        get { return _serverMode; }
        set {
            _serverMode = value;
            RebuildUrls();
        }
    }
    /// <summary>
    /// LIVE by default; setting serverMode to TEST switches the URL at once through RebuildUrls.
    /// </summary>
    private static KontagentServerMode _serverMode = KontagentServerMode.LIVE; // По умолчанию - контагент в рабочем режиме
    
    /// <summary>
    /// Indexed by app build type in Start: 0 Dev, 1 Stable, 2 ProdLike, 3 Prod.
    /// </summary>
    private static readonly string[] apiKeys = new string[]{
        "YOUR_KONTAGENT_API_KEY_DEV",
        "YOUR_KONTAGENT_API_KEY_STABLE",
        "YOUR_KONTAGENT_API_KEY_PRODLIKE",
        "YOUR_KONTAGENT_API_KEY_PROD"
    };

    /// <summary>
    /// Defaults to the Dev key, which stays in use when the build type matches none of the switch
    /// cases.
    /// </summary>
    private static string PLATFORM_API_KEY = apiKeys[0];
    private static SendMethod m_sendMethod = SendMethod.KSM_PLATFORM_AND_ALL;
    private static bool m_started = false;
    private static bool m_userInformationSended = false;


    /// <summary>
    /// Replaced as a whole by Load, so references to the old instance must not be kept elsewhere.
    /// </summary>
    private static EventManager m_eventManager = new EventManager();

    public static int NotSendedEvents {
        get { return m_eventManager.NotSendedEvents; }
    }

    /// <summary>
    /// Picks the key for the build type, then builds the URL, so the key is inside the URL before
    /// any event can be sent.
    /// </summary>
    public static void Start(SendMethod sendMethod, Func<long> getUserId) {
        m_sendMethod = sendMethod;
        GetUserId = getUserId;
        switch (VersionNumber.AppSign) {
            case VersionNumber.AppSignType.Dev:
                PLATFORM_API_KEY = apiKeys[0];
                break;
            case VersionNumber.AppSignType.Stable:
                PLATFORM_API_KEY = apiKeys[1];
                break;
            case VersionNumber.AppSignType.ProdLike:
                PLATFORM_API_KEY = apiKeys[2];
                break;
            case VersionNumber.AppSignType.Prod:
                PLATFORM_API_KEY = apiKeys[3];
                break;
        }
        // Must follow the key switch; RebuildUrls copies PLATFORM_API_KEY into the cached URL
        // string.
        RebuildUrls();

        // Bots turn sending off for the whole run; nothing in this class turns it back on.
        if(BotControl.BotEnabled) 
            SendEnabled = false;

        if (!SendEnabled)
            Debug.LogWarning("Kontagent: Send disabled");
        if (VersionNumber.Enterprise)
            Debug.Log("Kontagent: Enterprise Version");

        // Load runs before the startup events are queued because it may replace m_eventManager;
        // events queued earlier would go into the discarded manager.
        if (!BotControl.BotEnabled) {
            Load();
            SendAPA();
            SendPGR();
            SendCPU(new UserInfo(null));
        }
            
        // Until this flag is set, Update never starts a request, and pause or quit do not save.
        m_started = true;
    }

    /// <summary>
    /// Останавливает Kontagent
    /// </summary>
    public static void Stop() {
        m_started = false;
    }

    public static void Update() {
        m_eventManager.Update();
    }

    /// <summary>
    /// Saves only when pausing, not when resuming, and only after Start.
    /// </summary>
    public static void OnPause(bool pause) {
        if(pause && m_started)
            Save();
    }

    public static void OnQuit() {
        if (m_started)
            Save();
    }

    public static void RemoveAll() {
        m_eventManager.RemoveAll();
    }

    private static void SendAPA() {
        m_eventManager.SendAPA();
    }

    private static void SendPGR() {
        m_eventManager.SendPGR();
    }

    public static void SendMTU(int centsPay, int goodsId) {
        m_eventManager.SendMTU(centsPay, goodsId);
    }

    /// <summary>
    /// Only one CPU event carrying social network data is queued per run. Calls without that data,
    /// such as the empty one from Start, still queue an event and leave later calls open.
    /// </summary>
    public static void SendCPU(UserInfo userInfo) {
        if (m_userInformationSended)
            return;

        m_eventManager.SendCPU(userInfo);

        if (userInfo.HasSocialNetworkData)
            m_userInformationSended = true;
    }

    public static string GetInfo() {
        return string.Empty;
    }

    /// <summary>
    /// Chooses the test base unless the mode is LIVE and appends the key, e.g. base + key + "/"
    /// giving the prefix to which each event adds "apa/?s=...".
    /// </summary>
    private static void RebuildUrls() {
        string baseApi = BASE_API_STRING_TEST;
        if (_serverMode == KontagentServerMode.LIVE)
            baseApi = BASE_API_STRING;
        // Uses the key as it stands now, which is why Start calls this again after choosing the
        // key.
        m_cachedPlatformRestApi = baseApi + PLATFORM_API_KEY + "/";
    }

    /// <summary>
    /// Кодирует метод используемый при подключении и uid юзера
    /// </summary>
    /// <param name="sb">Для какой строки добавляем</param>
    /// <param name="methodName">Имя метода</param>
    private static void EncodeMethodAndUserId(StringBuilder sb, string methodName) {
        // Produces e.g. "evt/?s=42"; every later parameter starts with '&', so this must be
        // appended first.
        sb.Append(methodName);
        sb.Append("/?");
        sb.Append("s=");
        sb.Append(GetUserId());
    }

    /// <summary>
    /// Кодирует параметр в запрос
    /// </summary>
    /// <param name="sb">Для какой строки добавляем</param>
    /// <param name="paramName">Имя параметра</param>
    /// <param name="paramValue">Значение параметра</param>
    private static void EncodeParam(StringBuilder sb, object paramName, object paramValue) {
        // Non-string names and values go through ToString, so a null name or value throws here
        // before ValidateString can handle null.
        string name = paramName is string ? paramName as string : paramName.ToString();
        string value = paramValue is string ? paramValue as string : paramValue.ToString();

        name = ValidateString(name);
        value = ValidateString(value);

        sb.Append("&");
        sb.Append(name);
        sb.Append("=");
        sb.Append(value);
    }

    /// <summary>
    /// Заменяет символы запрещенные в URL
    /// </summary>
    private static string ValidateString(string str){
        // A null string becomes empty, so the parameter is still written as "name=".
        if (str == null)
            return string.Empty;

        StringBuilder sb = null;
        // Builds a copy only once a forbidden character appears; until then sb stays null and the
        // input is returned unchanged. Example "a b/c": at the space sb gets "a" plus '_', 'b' is
        // copied, '/' is dropped, 'c' is copied, giving "a_bc".
        for (int i = 0; i < str.Length; i++) {
            if (str[i] == '/' || str[i] == '\\' || str[i] == ' ' || str[i] == '\n' || str[i] == '\r') {
                if (sb == null) {
                    sb = new StringBuilder();
                    sb.Append(str, 0, i);
                }

                if (sb != null) {
                    if (str[i] == ' ')
                        sb.Append('_');
                    continue;
                }
            }

            if (sb != null)
                sb.Append(str[i]);
        }

        // Slashes, backslashes and line breaks are removed, and spaces become underscores.
        return sb == null ? str : sb.ToString();
    }

    /// <summary>
    /// Заменяет символы запрещенные в кодирование
    /// </summary>
    private static string ValidateStringForBase64(string str){
        if (str == null)
            return string.Empty;

        StringBuilder sb = null;
        // Same lazy copy as ValidateString, but only CR and LF are removed; everything else is
        // kept for the JSON text.
        for (int i = 0; i < str.Length; i++) {
            if (str[i] == '\n' || str[i] == '\r') {
                if (sb == null) {
                    sb = new StringBuilder();
                    sb.Append(str, 0, i);
                }
            } else if (sb != null)
                sb.Append(str[i]);
        }
        return sb == null ? str : sb.ToString();
    }

    /// <summary>
    /// Из словаря делает строку в формате JSON
    /// </summary>
    private static string SerializeToBase64(Dictionary<string, string> data) {
        // The capacity is only the sum of the value lengths, a starting size; the builder grows
        // past it.
        int tmpCounter = 0;
        foreach (var pair in data)
            tmpCounter += pair.Value.Length;
        StringBuilder sb = new StringBuilder(tmpCounter);

        sb.Append('{');

        //Параметр может начинаться с:
        //Если { или [ то считаем строку корректным JSON и оюрамляем ее кавычками не надо
        //В остальных случаях - оборачиваем в кавычки
        int counter = 0;
        // Keys are written as given, while values only lose their line breaks.
        foreach (KeyValuePair<string, string> pair in data) {
            if (counter++ > 0)
                sb.Append(',');
            string value = ValidateStringForBase64(pair.Value);
            sb.Append('"');
            sb.Append(pair.Key);
            sb.Append('"');
            sb.Append(':');
            // A value starting with '{' or '[' is written raw as nested JSON; any other value,
            // including an empty one, is quoted. Example: {"a":"1","b":"[2]"} becomes
            // {"a":"1","b":[2]}.
            if (value.Length > 0) {
                if (value[0] == '{' || value[0] == '[') {
                    sb.Append(value);
                    continue;

                }
            }
            sb.Append('"');
            sb.Append(value);
            sb.Append('"');
        }
        sb.Append('}');

        string rawStr = sb.ToString();
        byte[] parameterBytes = Encoding.UTF8.GetBytes(rawStr);

        // The JSON is UTF-8 encoded, then Base64, then URL escaped, because '+', '/' and '=' from
        // Base64 would otherwise break the query string.
        return Uri.EscapeDataString(Convert.ToBase64String(parameterBytes));
    }

    private static void SendCustomEvent(string eventName, Dictionary<string, string> parameters, int value = 1, byte level = 1) {
        m_eventManager.SendCustomEvent(eventName, parameters, value, level);
    }

    public static void SendEvent(string eventName, int value = 1, byte level = 1) {
        SendCustomEvent(eventName, null, value, level);
    }

    public static void SendEvent(string cat1, string eventName, int value = 1, byte level = 1) {
        SendCustomEvent(eventName, GetParams(cat1, null, null, null), value, level);
    }

    public static void SendEvent(string cat1, string eventName, Dictionary<string, string> data, int value = 1, byte level = 1) {
        SendCustomEvent(eventName, GetParams(cat1, null, null, data), value, level);
    }

    public static void SendEvent(string cat1, string cat2, string eventName, int value = 1, byte level = 1) {
        SendCustomEvent(eventName, GetParams(cat1, cat2, null, null), value, level);
    }

    public static void SendEvent(string cat1, string cat2, string eventName, Dictionary<string, string> data, int value = 1, byte level = 1) {
        SendCustomEvent(eventName, GetParams(cat1, cat2, null, data), value, level);
    }

    public static void SendEvent(string cat1, string cat2, string cat3, string eventName, int value = 1, byte level = 1) {
        SendCustomEvent(eventName, GetParams(cat1, cat2, cat3, null), value, level);
    }

    public static void SendEvent(string cat1, string cat2, string cat3, string eventName, Dictionary<string, string> data, int value = 1, byte level = 1) {
        SendCustomEvent(eventName, GetParams(cat1, cat2, cat3, data), value, level);
    }

    private static Dictionary<string, string> Parameters = new Dictionary<string, string>();

    /// <summary>
    /// Returns the one shared Parameters dictionary, cleared on each call; CustomEvent copies it
    /// into its own string at once, so later calls do not change queued events.
    /// </summary>
    private static Dictionary<string, string> GetParams(string cat1, string cat2, string cat3, Dictionary<string, string> data) {
        Parameters.Clear();

        // The levels nest: st2 needs st1 and st3 needs st2, so an empty cat1 drops every category
        // and the data too.
        if (!string.IsNullOrEmpty(cat1)) {
            Parameters["st1"] = cat1;

            if (!string.IsNullOrEmpty(cat2)) {
                Parameters["st2"] = cat2;

                if (!string.IsNullOrEmpty(cat3))
                    Parameters["st3"] = cat3;
            }

            // Data is only added when cat1 is present, and then as one Base64 JSON value under
            // "data".
            if (data != null && data.Count > 0)
                Parameters["data"] = SerializeToBase64(data);
        }

        return Parameters;
    }

    
    

    /// <summary>
    /// Bots never write the file. The whole manager is serialized, including events whose request
    /// is already in flight.
    /// </summary>
    public static void Save() {
        if (BotControl.BotEnabled)
            return;

        Debug.LogError("Kontagent SAVE. Events " + m_eventManager.NotSendedEvents);
        byte[] data = Spark.Serialize(m_eventManager);
        File.WriteAllBytes(FullDataPath, data);
    }

    /// <summary>
    /// A missing file leaves the current queue as it is; if the file cannot be read, the error is
    /// logged and the current queue is kept.
    /// </summary>
    private static void Load() {
        if (!File.Exists(FullDataPath))
            return;
        
        EventManager data = null;
        try {
            data = Spark.Deserialize<EventManager>(File.ReadAllBytes(FullDataPath));
        } catch {
            Debug.LogError("Kontagent. Load events failed");
        }
        
        if(data != null)
            m_eventManager = data;        
        Debug.LogError("Kontagent LOAD. Events " + m_eventManager.NotSendedEvents);

        // After loading, the file is overwritten with a single byte, so a second Load without a
        // Save in between does not restore the same events twice.
        File.WriteAllBytes(FullDataPath, new byte[1]);
       
    }

    /// <summary>
    /// Holds the unsent events per type and drives their requests; the Member numbers mark the five
    /// lists that Save and Load carry.
    /// </summary>
    private class EventManager {

        /// <summary>
        /// Caps the custom list at 1000 entries; see the trimming in SendCustomEvent.
        /// </summary>
        private static int CustomEventLimit = 1000;
        private static int MaxWWWCalls = 20;
        private int wwwCallsCount;

        [Member(1)]
        private List<APAEvent> m_apa = new List<APAEvent>();

        [Member(2)]
        private List<PGREvent> m_pgr = new List<PGREvent>();

        [Member(3)]
        private List<MTUEvent> m_mtu = new List<MTUEvent>();

        [Member(4)]
        private List<CPUEvent> m_cpu = new List<CPUEvent>();

        [Member(5)]
        private List<CustomEvent> m_custom = new List<CustomEvent>();

        /// <summary>
        /// Counts every queued event, including those whose request is in progress.
        /// </summary>
        public int NotSendedEvents {
            get { return m_apa.Count + m_pgr.Count + m_mtu.Count + m_cpu.Count + m_custom.Count; }
        }

        public void SendAPA() {
            // The PlayerPrefs key makes the APA event a one-time event per install, not per run.
            if (PlayerPrefs.HasKey("APA_PUSHED"))
                return;

            m_apa.Add(new APAEvent());
            PlayerPrefs.SetInt("APA_PUSHED", 1);
        }

        public void SendPGR() {
            m_pgr.Add(new PGREvent());
        }

        public void SendMTU(int centsPay, int goodsId) {
            m_mtu.Add(new MTUEvent(centsPay, goodsId));
        }

        public void SendCPU(UserInfo userInfo) {
            m_cpu.Add(new CPUEvent(userInfo));
        }

        /// <summary>
        /// Adds the event first, then checks the report and the limits, so the new event itself can
        /// be trimmed away.
        /// </summary>
        public void SendCustomEvent(string eventName, Dictionary<string, string> parameters, int value = 1, byte level = 1) {
            m_custom.Add(new CustomEvent(eventName, parameters, value, level));

            // At every 100th entry an error event is queued through the public API. It re-enters
            // here and makes the count 101, so it does not repeat.
            if (m_custom.Count % 100 == 0) {
                Kontagent.SendEvent("ErrorLog", "tooMuchEvents", m_custom.Count);
            }

            // Above 1000 entries, only events whose names are not in s_doNotSave are kept.
            if (m_custom.Count > CustomEventLimit) {
                List<CustomEvent> newList = new List<CustomEvent>();
                foreach (var custom in m_custom) {
                    if (custom.LocalSave)
                        newList.Add(custom);
                }
                m_custom = newList;
            }

            // If the kept events still exceed 1000, the oldest 100 (1000 * 0.1) are removed from
            // the front.
            if (m_custom.Count > CustomEventLimit)
                m_custom.RemoveRange(0, (int)(CustomEventLimit * 0.1f));
        }

        /// <summary>
        /// Goes through the lists in a fixed order: APA, PGR, MTU, CPU, custom.
        /// </summary>
        public void Update() {
            UdpateEventList(m_apa);
            UdpateEventList(m_pgr);
            UdpateEventList(m_mtu);
            UdpateEventList(m_cpu);
            UdpateEventList(m_custom);
        }

        public void RemoveAll() {
            m_apa.Clear();
            m_pgr.Clear();
            m_mtu.Clear();
            m_cpu.Clear();
            m_custom.Clear();
        }

        /// <summary>
        /// Takes the non-generic IList so one loop serves all five typed lists; each element must
        /// be a BaseEvent.
        /// </summary>
        private void UdpateEventList(System.Collections.IList events) {
            for (int i = 0; i < events.Count; ++i) {
                // Checked again for each event because wwwCallsCount changes inside the loop. A
                // user id equal to UInt32.MaxValue, being offline or an unset started flag all
                // block new requests.
                bool canSend = m_started && RemoteWebService.IsOnline && SendEnabled && GetUserId() != UInt32.MaxValue && wwwCallsCount <= MaxWWWCalls;
                UpdateEventResult result = UpdateEvent(events[i] as BaseEvent, canSend);
                if (result == UpdateEventResult.Send) {
                    wwwCallsCount++;
                } else if (result == UpdateEventResult.Done) {
                    wwwCallsCount--;
                    // The index is stepped back after removal so the next element, now at i, is
                    // not skipped.
                    events.RemoveAt(i --);
                } else if (result == UpdateEventResult.Error) {

                }
            }
        }

        enum UpdateEventResult { Void, Send, Done, Error };
        /// <summary>
        /// Void means nothing changed; Send means a request started this call; Done and Error come
        /// from the event's own flags after its Update.
        /// </summary>
        private UpdateEventResult UpdateEvent(BaseEvent evt, bool canSend) {
            UpdateEventResult result = UpdateEventResult.Void;

            if (evt.isSended == false) {
                if (canSend)
                {
                    evt.Send();
                    result = UpdateEventResult.Send;
                }
            }

            // Runs right after Send too, but Update returns early until the request has finished.
            if (evt.isSended)
                evt.Update();

            if (evt.isError)
                result = UpdateEventResult.Error;
            else if (evt.isDone)
                result = UpdateEventResult.Done;

            return result;
        }
    }

    /// <summary>
    /// Runs one HTTP request per event and retries it: 503 and FileNotFoundException errors retry
    /// at once, and other errors retry after a 30 second wait.
    /// </summary>
    private class BaseEvent {

        const int MaxErrorCount = 5;
        const float DelayAfterError = 30f;
        /// <summary>
        /// Shared by all events; each ToString clears it and reads it out before returning, so only
        /// one string can be built in it at a time.
        /// </summary>
        protected static StringBuilder s_stringBuilder = new StringBuilder();

        public bool isDone { get; private set; }
        public bool isSended { get; private set; }
        public bool isError { get; private set; }
        private float errorTime { get; set; }
        private int errorCount { get; set; }
        private UnityEngine.WWW m_www;

        /// <summary>
        /// A second call while a request exists does nothing; the URL is the cached prefix plus the
        /// subclass's ToString.
        /// </summary>
        public void Send() {
            if (m_www != null)
                return;

            isDone = false;
            isSended = true;
            m_www = new UnityEngine.WWW(m_cachedPlatformRestApi + ToString());
        }

        /// <summary>
        /// Nothing happens until the current request completes; an errored request stays completed
        /// during the wait, so the timer below is still checked.
        /// </summary>
        public void Update() {
            if (m_www == null || !m_www.isDone)
                return;

            // During the 30 second delay the event keeps reporting isError.
            if (isError && Time.realtimeSinceStartup - errorTime <= DelayAfterError)
                return;

            // After the delay the same URL is requested again and the error flag is cleared.
            if (isError && Time.realtimeSinceStartup - errorTime > DelayAfterError) {
                isError = false;
                errorTime = 0f;
                m_www = new WWW(m_www.url);
            } else if (m_www.error == null) {
                isDone = true;
                m_www = null;
            } else if (m_www.error.StartsWith("503")) {
                m_www = new WWW(m_www.url);
            } else if (m_www.error.StartsWith("java.io.FileNotFoundException")) {
                m_www = new WWW(m_www.url);
            } else {
                Debug.LogWarning("WWW Error: " + m_www.error + ", URL: " + m_www.url);
                // Counts only the delayed errors: five of them set isError, the sixth marks the
                // event done, and it is then removed unsent.
                if (errorCount < MaxErrorCount) {
                    isError = true;
                    errorTime = Time.realtimeSinceStartup;
                    errorCount += 1;
                } else {
                    isError = false;
                    isDone = true;
                    m_www = null;
                }
            }
        }
    }

    private class APAEvent : BaseEvent {
        [Member(1)]
        private int m_timestamp;

        /// <summary>
        /// Stores the creation time as whole seconds since 1970-01-01 UTC, cast to int.
        /// </summary>
        public APAEvent() {
            m_timestamp = (int)((DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds);
        }

        public override string ToString() {
            s_stringBuilder.Length = 0;
            Kontagent.EncodeMethodAndUserId(s_stringBuilder, "apa");
            Kontagent.EncodeParam(s_stringBuilder, "ts", m_timestamp);
            return s_stringBuilder.ToString();
        }
    }

    private class PGREvent : BaseEvent {

        [Member(1)]
        private int m_timestamp;

        [Member(2)]
        private string m_ipAddress = string.Empty;

        public PGREvent() {
            m_timestamp = (int)((DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds);
            try {
                // Any failure reading the address leaves it empty, and ToString then leaves out
                // the "ip" parameter.
                m_ipAddress = Network.player.ipAddress;
            } catch { }
        }

        public override string ToString() {
            s_stringBuilder.Length = 0;
            Kontagent.EncodeMethodAndUserId(s_stringBuilder, "pgr");
            if (!string.IsNullOrEmpty(m_ipAddress))
                Kontagent.EncodeParam(s_stringBuilder, "ip", m_ipAddress);
            Kontagent.EncodeParam(s_stringBuilder, "ts", m_timestamp);
            return s_stringBuilder.ToString();
        }
    }

    private class MTUEvent : BaseEvent {

        [Member(1)]
        private int m_timestamp;

        [Member(2)]
        private int m_centsPay;

        [Member(3)]
        private int m_goodsId;

        /// <summary>
        /// Parameterless constructor leaves the amount and goods id at zero.
        /// </summary>
        public MTUEvent() {
            m_timestamp = (int)((DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds);
        }

        public MTUEvent(int centsPay, int goodsId) {
            m_timestamp = (int)((DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds);
            m_centsPay = centsPay;
            m_goodsId = goodsId;
        }

        public override string ToString() {
            s_stringBuilder.Length = 0;
            // The amount goes in "v", and the goods id is sent inside the Base64 "data" JSON.
            Kontagent.EncodeMethodAndUserId(s_stringBuilder, "mtu");
            Kontagent.EncodeParam(s_stringBuilder, "v", m_centsPay);
            JsonData d = new JsonData();
            JsonData data = d.AddGoodsId(m_goodsId);
            Kontagent.EncodeParam(s_stringBuilder, "data", Kontagent.SerializeToBase64(data.Get()));
            Kontagent.EncodeParam(s_stringBuilder, "ts", m_timestamp);
            return s_stringBuilder.ToString();
        }
    }

    private class CPUEvent : BaseEvent {

        [Member(1)]
        private int m_timestamp;

        [Member(2)]
        private UserInfo m_userInfo;

        public CPUEvent() {
            m_timestamp = (int)((DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds);
            m_userInfo = new UserInfo(null);
        }

        /// <summary>
        /// A null userInfo is replaced by an empty one so ToString can read its fields without
        /// checks.
        /// </summary>
        public CPUEvent(UserInfo userInfo) {
            m_timestamp = (int)((DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds);
            if (userInfo == null)
                userInfo = new UserInfo(null);
            m_userInfo = userInfo;
        }

        public override string ToString() {
            s_stringBuilder.Length = 0;
            Kontagent.EncodeMethodAndUserId(s_stringBuilder, "cpu");
            if(m_userInfo.BirthYear > 0)
                Kontagent.EncodeParam(s_stringBuilder, "b", m_userInfo.BirthYear);
            if(m_userInfo.Gender != GenderType.UNKNOWN)
                Kontagent.EncodeParam(s_stringBuilder, "g", m_userInfo.Gender);
            if(!string.IsNullOrEmpty(m_userInfo.Country))
                Kontagent.EncodeParam(s_stringBuilder, "lc", m_userInfo.Country);

            Kontagent.EncodeParam(s_stringBuilder, "v_maj", VersionNumber.ServerVersionString);

            // Each JsonData pair is sent twice: as its own query parameter and again inside the
            // Base64 "data" value.
            foreach (var pair in m_userInfo.JsonData)
                Kontagent.EncodeParam(s_stringBuilder, pair.Key, pair.Value);
            if (m_userInfo.JsonData.Count > 0)
                Kontagent.EncodeParam(s_stringBuilder, "data", Kontagent.SerializeToBase64(m_userInfo.JsonData));
            Kontagent.EncodeParam(s_stringBuilder, "ts", m_timestamp);

            return s_stringBuilder.ToString();
        }
    }

    private class CustomEvent : BaseEvent {

        [Member(1)]
        private int m_timestamp;

        [Member(2)]
        private string m_data = string.Empty;

        public CustomEvent() {
            m_timestamp = (int)((DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds);
        }

        /// <summary>
        /// Encodes the name, categories, value and level once at creation into m_data; ToString
        /// later adds only the method, the user id and the timestamp.
        /// </summary>
        public CustomEvent(string eventName, Dictionary<string, string> parameters, int value = 1, byte level = 1) {
            s_stringBuilder.Length = 0;
            // LocalSave is false for names in s_doNotSave; such events are the first dropped when
            // the custom list passes its limit.
            LocalSave = !Array.Exists(s_doNotSave, (string name) => { 
                return name == eventName;
            });
            m_timestamp = (int)((DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds);

            // The string starts with '&', so it can follow "evt/?s=<id>" directly in ToString.
            Kontagent.EncodeParam(s_stringBuilder, "n", eventName);
            if (parameters != null)
                foreach(var pair in parameters)
                    Kontagent.EncodeParam(s_stringBuilder, pair.Key, pair.Value);
            Kontagent.EncodeParam(s_stringBuilder, "v", value);
            Kontagent.EncodeParam(s_stringBuilder, "l", (int)level);

            m_data = s_stringBuilder.ToString();
        }

        /// <summary>
        /// Names matched exactly against the event name; an event counts as in the list if any
        /// entry matches.
        /// </summary>
        static readonly string[] s_doNotSave = {
                "BlockBuilded",
                "ZoneBuilded",
                "WindUsed",
                "BuildingTapped",
                "BuildingCreated",
                "LivesBought",
                "GoogleQuestProgressed",
                "CreatureGetExp",
                "CreatureGiveExp",
                "OpponentRepicked",
                "CreatureSwitchedToInventory",
                "CreatureSwitchedToArmy",
                "CrystalBought",
                "AutobattleEnabled",
                "ArenaOpponentsGenerated",
                "AbilityUsed",
                "HandUsed",
                "CreatureKill",
                "GlyphUsed",
                "SwapUsed",
                "GoldObtained",
                "WindObtained",
                "CrystalObtained",
                "FPObtained",
                "RedPortalOpened",
                "BluePortalOpened",
                "AutobattleButton",
                "MapButton",
                "SocialButton",
                "FusionButton",
                "ShopButton",
                "FeaturingClick",
                "ShopItemTried",
                "OutToDateScreen",
                "OutToDateScreenOK",
                "OfferLoading",
                "OfferLoaded",
                "OfferAccepted",
                "OfferRewardLoaded",
                "EventInviteShow",
                "ArenaButton",
                "GoogleQuestButtom",
                "AuthErrorWindow",
                "AuthErrorWindowRelogin",
                "AuthErrorWindowTryAgain",
                "LogOut",
                "CreatureBought" ,
                "AetherBought" ,
                "BoosterBought" ,
                "WindBought" ,
                "CrystalBought" ,
                "ShopItemBought" ,
                "OfferAccepted" ,
                "OfferDeclined" ,
                "GoogleQuestReward" ,
                "ArenaRewardObtained" ,
                "FbConnected" ,
                "SharingPosted" ,
                "OgPosted" ,
                "FbFriendInvited" ,
                "FriendInvited" ,
                "FriendGiftRecieved" ,
                "SharingHostRecieved" ,
                "SharingGuestRecieved" ,
                "GCAuthorized" ,
                "GCAchievementGot" ,
                "WindowShow" ,
                "SizeCalculated" ,
                "OkClicked" ,
                "DownloadComplete" ,
            };

        /// <summary>
        /// True unless the event name is in s_doNotSave.
        /// </summary>
        public bool LocalSave { get; private set; }

        /// <summary>
        /// Produces "evt/?s=&lt;id&gt;" plus the stored parameters and "&amp;ts=&lt;seconds&gt;",
        /// which is appended to the cached prefix by Send.
        /// </summary>
        public override string ToString() {
            s_stringBuilder.Length = 0;
            Kontagent.EncodeMethodAndUserId(s_stringBuilder, "evt");
            s_stringBuilder.Append(m_data);
            Kontagent.EncodeParam(s_stringBuilder, "ts", m_timestamp);
            return s_stringBuilder.ToString();
        }
    }

}
