/*
 * Keeps a player's mail entries, gives each one a unique Id, and saves UserData after each change
 * to the list; Add and Remove also fire the UI update event.
 */
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson.Serialization.Attributes;

[BsonIgnoreExtraElements]
public class Mailbox
{
    [BsonIgnore]
    public const string ENTRIES = "entries";

    [Spark.Member(1)]
    [BsonElement(ENTRIES)]
    public List<MailboxEntry> Entries
    {
        get { return _entryList; }
        set { _entryList = value; }
    }

    /// <summary>
    /// Carries BsonIgnore and no Spark.Member tag; Add raises it and DropNewCounter resets it to
    /// zero.
    /// </summary>
    [BsonIgnore]
    public int NewCount { get; set; }

    [BsonIgnore]
    public int InboxCount
    {
        get { return Entries.Count; }
    }

    private List<MailboxEntry> _entryList = new List<MailboxEntry>();

    public void Add(MailboxEntry me)
    {
        me.Id = GenerateId();
        _entryList.Add(me);
        NewCount += 1;
        UserData.SaveAll();
        EoUIRoot.fireUpdateEvent();
    }

    public void DropNewCounter()
    {
        NewCount = 0;
        // сохранять не нужно
    }

    public void Remove(MailboxEntry me)
    {
        // Matches entries by Id, not by reference; an unknown Id only logs an error, and the
        // update event still fires.
        int pos = _entryList.FindIndex(item => item.Id == me.Id);
        if (pos == -1)
            UnityEngine.Debug.LogError("Index was wrong");
        else
        {
            _entryList.RemoveAt(pos);
            UserData.SaveAll();
        }

        EoUIRoot.fireUpdateEvent();
    }

    public void UpdateMailboxEntry(byte[] serData, int id)
    {
        MailboxEntry me = _entryList.FirstOrDefault(x => x.Id == id);
        if (me != null)
        {
            me.serializedData = serData;
            UserData.SaveAll();
        }
        else
        {
            UnityEngine.Debug.LogError("Error while update local data");
        }
    }

    /// <summary>
    /// Starts above the entry count and climbs to the first unused Id: with Ids 2 and 3 the count
    /// is 2, 3 is taken, and 4 is returned.
    /// </summary>
    private int GenerateId()
    {
        int id = InboxCount;
        int pos = 0;
        do
        {
            id++;
            pos = _entryList.FindIndex(item => item.Id == id);
        } while (pos >= 0);

        return id;
    }
}
