// Stand-in for the ad and analytics helper (PlayHavenHelper) that the game calls and no file
// holds: no ad or analytics service is reached; it keeps what it is told.
using System.Collections.Generic;

public static class PlayHavenHelper
{
    public enum Tag
    {
        game_launch,
        tutorial_finished,
        loyal_user,
    }

    /// <summary>A purchase as reported: the goods package and where it was bought.</summary>
    public class Purchase
    {
        public object goods;
        public object source;
    }

    public static bool initialized { get; private set; }

    /// <summary>The tags reported, in order.</summary>
    public static readonly List<Tag> reportedTags = new List<Tag>();

    /// <summary>The last value set for each parameter.</summary>
    public static readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

    /// <summary>The purchases reported, in order.</summary>
    public static readonly List<Purchase> purchases = new List<Purchase>();

    public static void init()
    {
        initialized = true;
    }

    public static void reportTag(Tag tag)
    {
        reportedTags.Add(tag);
    }

    public static void setParameter(string name, float value)
    {
        parameters[name] = value;
    }

    /// <summary>Keeps the game's goods package and purchase source as they are given.</summary>
    public static void trachPurchase<TGoods, TSource>(TGoods goods, TSource source)
    {
        purchases.Add(new Purchase { goods = goods, source = source });
    }
}
