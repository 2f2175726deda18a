// Stand-in for the Facebook SDK (FB, FBResult, FacebookDelegate, Facebook.InitDelegate,
// Facebook.HttpMethod): no sign-in service is reached. Login signs in the one stand-in user that
// FacebookStandIn names (from the settings FACEBOOK_USER_ID and FACEBOOK_USER_NAME) and is refused
// while no id is set; API, Feed and AppRequest answer from what the stand-in holds: that user, the
// friends FACEBOOK_USER_FRIENDS names and what the game posted.
using System;
using System.Collections.Generic;

namespace Facebook
{
    public delegate void InitDelegate();

    public enum HttpMethod
    {
        GET,
        POST,
    }

    /// <summary>
    /// The stand-in's settings and what it holds: the user that Login signs in, that user's
    /// friends, and the objects the game posted, keyed by graph path.
    /// </summary>
    public static class FacebookStandIn
    {
        public static string UserId = Environment.GetEnvironmentVariable("FACEBOOK_USER_ID");
        public static string UserName = Environment.GetEnvironmentVariable("FACEBOOK_USER_NAME");
        public static string Gender = Environment.GetEnvironmentVariable("FACEBOOK_USER_GENDER") ?? string.Empty;
        public static string Locale = Environment.GetEnvironmentVariable("FACEBOOK_USER_LOCALE") ?? string.Empty;
        public static string PictureUrl = Environment.GetEnvironmentVariable("FACEBOOK_USER_PICTURE") ?? string.Empty;
        public static TimeSpan TokenLifetime = TimeSpan.FromDays(60);

        /// <summary>Ids of the signed-in user's friends: FACEBOOK_USER_FRIENDS, comma-separated.</summary>
        public static readonly List<string> Friends = new List<string>(
            (Environment.GetEnvironmentVariable("FACEBOOK_USER_FRIENDS") ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));

        /// <summary>Objects posted through API, Feed and AppRequest, by id.</summary>
        public static readonly Dictionary<string, Dictionary<string, object>> Objects = new Dictionary<string, Dictionary<string, object>>();

        /// <summary>Ids of the objects posted to each edge ("{id}/feed", "{id}/scores", ...).</summary>
        public static readonly Dictionary<string, List<string>> Edges = new Dictionary<string, List<string>>();

        /// <summary>App events logged through FB.AppEvents, in order.</summary>
        public static readonly List<string> LoggedEvents = new List<string>();

        public static int Activations;

        private static int s_lastObjectId;

        internal static string Post(string path, IDictionary<string, object> fields)
        {
            string id = string.Format("{0}_{1}", UserId, ++s_lastObjectId);
            var obj = new Dictionary<string, object>(fields);
            obj["id"] = id;
            Objects[id] = obj;
            List<string> edge;
            if (!Edges.TryGetValue(path, out edge))
            {
                edge = new List<string>();
                Edges[path] = edge;
            }
            edge.Add(id);
            return id;
        }
    }
}

public delegate void FacebookDelegate(FBResult result);

public class FBResult
{
    public FBResult(string text, string error)
    {
        Text = text;
        Error = error;
    }

    public string Text { get; private set; }

    /// <summary>Null when the call succeeded.</summary>
    public string Error { get; private set; }
}

public static class FB
{
    public static class AppEvents
    {
        /// <summary>
        /// The Facebook SDK sends app events to Facebook; this stub only appends them, in order, to
        /// LoggedEvents.
        /// </summary>
        public static void LogEvent(string logEvent)
        {
            Facebook.FacebookStandIn.LoggedEvents.Add(logEvent);
        }

        public static void LogPurchase(float logPurchase, string currency)
        {
            // The purchase becomes one line of text in LoggedEvents, with the amount formatted in
            // the invariant culture, and is not reported anywhere, unlike the SDK.
            Facebook.FacebookStandIn.LoggedEvents.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "purchase {0} {1}", logPurchase, currency));
        }
    }

    private static bool s_initialized;
    private static string s_userId;
    private static string s_accessToken;
    private static DateTime s_accessTokenExpiresAt;

    public static bool IsLoggedIn
    {
        get { return s_userId != null && DateTime.UtcNow < s_accessTokenExpiresAt; }
    }

    public static string UserId
    {
        get { return IsLoggedIn ? s_userId : string.Empty; }
    }

    public static string AccessToken
    {
        get { return IsLoggedIn ? s_accessToken : string.Empty; }
    }

    public static DateTime AccessTokenExpiresAt
    {
        get { return s_accessTokenExpiresAt; }
    }

    /// <summary>
    /// The SDK initialises asynchronously and calls onInitComplete once it is ready; here the flag
    /// is set and the callback runs at once, before Init returns.
    /// </summary>
    public static void Init(Facebook.InitDelegate onInitComplete)
    {
        s_initialized = true;
        if (onInitComplete != null)
            onInitComplete();
    }

    public static void ActivateApp()
    {
        // The SDK reports the app activation to Facebook; this stub only counts the calls in
        // Activations.
        Facebook.FacebookStandIn.Activations++;
    }

    /// <summary>Signs in the stand-in user; refused while no user id is set.</summary>
    public static void Login(string scope, FacebookDelegate callback)
    {
        string userId = Facebook.FacebookStandIn.UserId;
        FBResult result;
        if (!s_initialized)
        {
            result = new FBResult(string.Empty, "FB.Login called before FB.Init");
        }
        else if (string.IsNullOrEmpty(userId))
        {
            result = new FBResult(string.Empty, "Login refused: no user is set");
        }
        else
        {
            // Unlike the SDK, no login dialog appears and the user cannot decline permissions: the
            // whole requested scope string is echoed back as granted, with a fresh random token.
            s_userId = userId;
            s_accessToken = Guid.NewGuid().ToString("N");
            s_accessTokenExpiresAt = DateTime.UtcNow + Facebook.FacebookStandIn.TokenLifetime;
            result = new FBResult(MiniJSON.Json.Serialize(new Dictionary<string, object>
            {
                { "user_id", s_userId },
                { "access_token", s_accessToken },
                { "granted_scopes", scope },
            }), null);
        }
        if (callback != null)
            callback(result);
    }

    public static void Logout()
    {
        s_userId = null;
        s_accessToken = null;
        s_accessTokenExpiresAt = DateTime.MinValue;
    }

    /// <summary>
    /// Answers a graph query from what the stand-in holds: "me" is the signed-in user, GET of a
    /// user gives its fields (or those listed in "fields"), "{user}/friends" the friends' ids,
    /// "{user}/picture" the picture, any other path an object or the objects posted to it; POST
    /// keeps formData as a new object under the path and answers its id.
    /// </summary>
    public static void API(string query, Facebook.HttpMethod method, FacebookDelegate callback, Dictionary<string, string> formData = null)
    {
        FBResult result = Answer(query, method, formData);
        if (callback != null)
            callback(result);
    }

    public static void Feed(string toId = "", string link = "", string linkName = "", string linkCaption = "",
        string linkDescription = "", string picture = "", string mediaSource = "", string actionName = "",
        string actionLink = "", string reference = "", Dictionary<string, string[]> properties = null,
        FacebookDelegate callback = null)
    {
        // The SDK opens a share dialog that the user can cancel; this stub posts these fields,
        // empty ones included, straight to the target's feed and answers with the new post's id.
        var fields = new Dictionary<string, string>
        {
            { "link", link }, { "name", linkName }, { "caption", linkCaption }, { "description", linkDescription },
            { "picture", picture }, { "source", mediaSource }, { "action_name", actionName },
            { "action_link", actionLink }, { "ref", reference },
        };
        if (properties != null)
            foreach (var property in properties)
                fields[property.Key] = string.Join(",", property.Value);
        string target = string.IsNullOrEmpty(toId) ? "me" : toId;
        FBResult result = Answer(target + "/feed", Facebook.HttpMethod.POST, fields);
        if (callback != null)
            callback(result);
    }

    /// <summary>
    /// Sends a request to the ids in "to", or, with none given, to every friend the stand-in holds
    /// that is not in excludeIds, up to maxRecipients.
    /// </summary>
    public static void AppRequest(string message, string[] to = null, List<object> filters = null, string[] excludeIds = null,
        int? maxRecipients = null, string data = "", string title = "", FacebookDelegate callback = null)
    {
        FBResult result;
        if (!IsLoggedIn)
        {
            result = new FBResult(string.Empty, "AppRequest needs a signed-in user");
        }
        else
        {
            // The SDK lets the user pick recipients in a dialog that applies the filters; this
            // stub picks them itself, ignores filters, and treats a null maxRecipients as no
            // limit.
            var recipients = new List<object>();
            var candidates = to ?? Facebook.FacebookStandIn.Friends.ToArray();
            foreach (string id in candidates)
            {
                if (excludeIds != null && Array.IndexOf(excludeIds, id) >= 0)
                    continue;
                if (maxRecipients.HasValue && recipients.Count >= maxRecipients.Value)
                    break;
                recipients.Add(id);
            }
            string requestId = Facebook.FacebookStandIn.Post(s_userId + "/apprequests", new Dictionary<string, object>
            {
                { "message", message }, { "data", data }, { "title", title }, { "to", recipients },
            });
            result = new FBResult(MiniJSON.Json.Serialize(new Dictionary<string, object>
            {
                { "request", requestId }, { "to", recipients },
            }), null);
        }
        if (callback != null)
            callback(result);
    }

    private static FBResult Answer(string query, Facebook.HttpMethod method, IDictionary<string, string> formData)
    {
        if (!IsLoggedIn)
            return new FBResult(string.Empty, "Graph request needs a signed-in user");

        string path = query.TrimStart('/');
        var parameters = new Dictionary<string, string>();
        int queryStart = path.IndexOf('?');
        if (queryStart >= 0)
        {
            foreach (string pair in path.Substring(queryStart + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                if (eq < 0)
                    parameters[pair] = string.Empty;
                else
                    parameters[pair.Substring(0, eq)] = Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
            path = path.Substring(0, queryStart);
        }
        path = path.TrimEnd('/');
        string[] parts = path.Split('/');
        if (parts[0] == "me")
            parts[0] = s_userId;
        path = string.Join("/", parts);

        if (method == Facebook.HttpMethod.POST)
        {
            var fields = new Dictionary<string, object>();
            if (formData != null)
                foreach (var field in formData)
                    fields[field.Key] = field.Value;
            string id = Facebook.FacebookStandIn.Post(path, fields);
            return Ok(new Dictionary<string, object> { { "id", id } });
        }

        if (parts.Length == 1 && parts[0] == s_userId)
            return Ok(Select(UserObject(), parameters));
        if (parts.Length == 2 && parts[0] == s_userId && parts[1] == "friends")
        {
            var friends = new List<object>();
            foreach (string id in Facebook.FacebookStandIn.Friends)
                friends.Add(Select(new Dictionary<string, object> { { "id", id } }, parameters));
            return Ok(new Dictionary<string, object> { { "data", friends } });
        }
        if (parts.Length == 2 && parts[0] == s_userId && parts[1] == "picture")
            return Ok(new Dictionary<string, object> { { "data", Picture() } });

        Dictionary<string, object> obj;
        if (parts.Length == 1 && Facebook.FacebookStandIn.Objects.TryGetValue(parts[0], out obj))
            return Ok(Select(obj, parameters));
        List<string> edge;
        if (Facebook.FacebookStandIn.Edges.TryGetValue(path, out edge))
        {
            var data = new List<object>();
            foreach (string id in edge)
                data.Add(Select(Facebook.FacebookStandIn.Objects[id], parameters));
            return Ok(new Dictionary<string, object> { { "data", data } });
        }
        return new FBResult(string.Empty, string.Format("Unknown graph path: {0}", path));
    }

    private static Dictionary<string, object> UserObject()
    {
        string name = Facebook.FacebookStandIn.UserName ?? string.Empty;
        int space = name.IndexOf(' ');
        return new Dictionary<string, object>
        {
            { "id", s_userId },
            { "name", name },
            { "first_name", space < 0 ? name : name.Substring(0, space) },
            { "last_name", space < 0 ? string.Empty : name.Substring(space + 1) },
            { "gender", Facebook.FacebookStandIn.Gender },
            { "locale", Facebook.FacebookStandIn.Locale },
            { "picture", new Dictionary<string, object> { { "data", Picture() } } },
        };
    }

    private static Dictionary<string, object> Picture()
    {
        string url = Facebook.FacebookStandIn.PictureUrl ?? string.Empty;
        return new Dictionary<string, object> { { "url", url }, { "is_silhouette", url.Length == 0 } };
    }

    /// <summary>Keeps the fields named in the "fields" parameter, when there is one.</summary>
    private static Dictionary<string, object> Select(Dictionary<string, object> obj, Dictionary<string, string> parameters)
    {
        string fields;
        if (!parameters.TryGetValue("fields", out fields) || fields.Length == 0)
            return obj;
        var selected = new Dictionary<string, object>();
        foreach (string field in fields.Split(','))
        {
            object value;
            if (obj.TryGetValue(field, out value))
                selected[field] = value;
        }
        return selected;
    }

    private static FBResult Ok(Dictionary<string, object> answer)
    {
        return new FBResult(MiniJSON.Json.Serialize(answer), null);
    }
}
