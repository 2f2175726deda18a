using System;
using System.Collections.Generic;
using System.IO;
using SharedTypes;
using Xunit;

namespace Game.Tests
{
    public class CoreTests
    {
        // Written as AuthServiceProxy writes its arguments, then read back argument by argument as
        // the server does, up to the x-DL length that RemoteWebService sends.
        [Fact]
        public void ProxyArgumentStream_IsReadBackArgumentByArgument()
        {
            var stream = new BinaryWriter(new MemoryStream());
            foreach (byte[] buffer in new[] {
                Spark.Serialize("fb"), Spark.Serialize("1234567"), Spark.Serialize("Name Ünicode"),
                Spark.Serialize((string)null), Spark.Serialize(true), Spark.Serialize(42u), Spark.Serialize(new byte[] { 9, 8, 7 }) })
            {
                stream.Write(buffer.Length);
                stream.Write(buffer);
            }
            long paramLength = stream.BaseStream.Length;
            stream.Write("session");
            stream.Write(77u);

            byte[] body = ((MemoryStream)stream.BaseStream).ToArray();
            var reader = new BinaryReader(new MemoryStream(body, 0, (int)paramLength));
            Func<byte[]> next = () => reader.ReadBytes(reader.ReadInt32());
            Assert.Equal("fb", Spark.Deserialize<string>(next()));
            Assert.Equal("1234567", Spark.Deserialize<string>(next()));
            Assert.Equal("Name Ünicode", Spark.Deserialize<string>(next()));
            Assert.Null(Spark.Deserialize<string>(next()));
            Assert.True(Spark.Deserialize<bool>(next()));
            Assert.Equal(42u, Spark.Deserialize<uint>(next()));
            Assert.Equal(new byte[] { 9, 8, 7 }, Spark.Deserialize<byte[]>(next()));
            Assert.Equal(paramLength, reader.BaseStream.Position);

            // The server's reply to Reg, read as the proxy's callback reads it.
            var key = Spark.Deserialize<PlayerKey>(Spark.Serialize(new PlayerKey { clientId = 4000000000u, key = new byte[] { 1, 2 } }));
            Assert.Equal(4000000000u, key.clientId);
            Assert.Equal(new byte[] { 1, 2 }, key.key);
        }

        // The reply of GameDataBundleServiceProxy, nested in the collection the data sync keeps.
        [Fact]
        public void SharedType_RoundTripsWithNestedClassAndNullMember()
        {
            var sent = new AssetBundleDataCollection { Revision = 3, Ts = 1234567890123L };
            sent.GameDataBundle.version = 12;
            sent.GameDataBundle.CDNServer = null;
            sent.GameDataBundle.missionsToRestart = new List<int> { 4, 8 };

            var read = Spark.Deserialize<AssetBundleDataCollection>(Spark.Serialize(sent));

            Assert.Equal(3, read.Revision);
            Assert.Equal(1234567890123L, read.Ts);
            Assert.Equal(12, read.GameDataBundle.version);
            Assert.Null(read.GameDataBundle.CDNServer);
            Assert.Equal(new List<int> { 4, 8 }, read.GameDataBundle.missionsToRestart);
            Assert.Null(Spark.Deserialize<AssetBundleData>(Spark.Serialize((AssetBundleData)null)));
        }

        private class OldSave
        {
            [Spark.Member(1)] public int kept = 0;
            [Spark.Member(2)] public List<string> dropped = null;
            [Spark.Member(4)] public string alsoKept = null;
        }

        private class NewSave
        {
            [Spark.Member(1)] public int kept = -1;
            [Spark.Member(3)] public int added = 99;
            [Spark.Member(4)] public string alsoKept = "default";
        }

        [Fact]
        public void MembersMissingOnOneSide_AreSkippedByNumber()
        {
            var old = new OldSave { kept = 5, dropped = new List<string> { "a", null, "b" }, alsoKept = "x" };
            var upgraded = Spark.Deserialize<NewSave>(Spark.Serialize(old));
            Assert.Equal(5, upgraded.kept);
            Assert.Equal(99, upgraded.added);
            Assert.Equal("x", upgraded.alsoKept);

            var downgraded = Spark.Deserialize<OldSave>(Spark.Serialize(new NewSave { kept = 6, added = 7, alsoKept = null }));
            Assert.Equal(6, downgraded.kept);
            Assert.Null(downgraded.dropped);
            Assert.Null(downgraded.alsoKept);

            // First-commit types that share only member 1 (version / unitsSold).
            var state = Spark.Deserialize<StoreItemState>(Spark.Serialize(new AssetBundleData { version = 21, CDNServer = "cdn" }));
            Assert.Equal(21, state.unitsSold);
            Assert.Equal(0, state.storeItemId);
        }

        private enum Color : byte { Red = 1, Blue = 200 }

        private struct Cell
        {
            [Spark.Member(1)] public int x;
            [Spark.Member(2)] public Color color;
        }

        private class Shapes
        {
            [Spark.Member(1)] public Color color;
            [Spark.Member(2)] public int? missing = 5;
            [Spark.Member(3)] public double? present;
            [Spark.Member(4)] public DateTime utc;
            [Spark.Member(5)] public Dictionary<string, DateTime> times;
            [Spark.Member(6)] public Dictionary<int, Shapes> children;
            [Spark.Member(7)] public Color[] colors;
            [Spark.Member(8)] public List<List<Cell>> grid;
            [Spark.Member(9)] public byte[] empty;
            [Spark.Member(10)] public char letter;
            [Spark.Member(11)] private long secret;
            [Spark.Member(12)] public Shapes nested { get; private set; }

            public long Secret { get { return secret; } set { secret = value; } }
            public void SetNested(Shapes value) { nested = value; }
        }

        [Fact]
        public void Shapes_RoundTrip()
        {
            var sent = new Shapes
            {
                color = Color.Blue,
                missing = null,
                present = 2.5,
                utc = new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc),
                times = new Dictionary<string, DateTime> { { "a", new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Local) } },
                children = new Dictionary<int, Shapes> { { 7, new Shapes { color = Color.Red } }, { 8, null } },
                colors = new[] { Color.Red, Color.Blue },
                grid = new List<List<Cell>> { new List<Cell> { new Cell { x = 3, color = Color.Red } }, null },
                empty = new byte[0],
                letter = 'Ж',
                Secret = long.MinValue,
            };
            sent.SetNested(new Shapes { present = -1 });

            var read = Spark.Deserialize<Shapes>(Spark.Serialize(sent));

            Assert.Equal(Color.Blue, read.color);
            Assert.Null(read.missing);
            Assert.Equal(2.5, read.present);
            Assert.Equal(sent.utc, read.utc);
            Assert.Equal(DateTimeKind.Utc, read.utc.Kind);
            Assert.Equal(DateTimeKind.Local, read.times["a"].Kind);
            Assert.Equal(Color.Red, read.children[7].color);
            Assert.Null(read.children[8]);
            Assert.Equal(sent.colors, read.colors);
            Assert.Equal(3, read.grid[0][0].x);
            Assert.Equal(Color.Red, read.grid[0][0].color);
            Assert.Null(read.grid[1]);
            Assert.Empty(read.empty);
            Assert.Equal('Ж', read.letter);
            Assert.Equal(long.MinValue, read.Secret);
            Assert.Equal(-1, read.nested.present);
            Assert.Null(read.nested.nested);
        }

        private class TriggerLike
        {
            [Spark.Member(1)] protected bool m_completed;
            public bool Completed { get { return m_completed; } set { m_completed = value; } }
        }

        private class TurnTrigger : TriggerLike
        {
            [Spark.Member(100)] private int m_turn;
            public int Turn { get { return m_turn; } set { m_turn = value; } }
        }

        // TClass<T> serializes an object-typed value and reads it back as its concrete type.
        [Fact]
        public void ObjectTypedRoot_IsWrittenAsItsRuntimeTypeWithBaseMembers()
        {
            object trigger = new TurnTrigger { Completed = true, Turn = 4 };
            var read = Spark.Deserialize<TurnTrigger>(Spark.Serialize(trigger));
            Assert.True(read.Completed);
            Assert.Equal(4, read.Turn);
        }

        private class Versioned : Spark.ICallbacks
        {
            [Spark.Member(95)] public int tutorialVersion = 9;
            public readonly List<string> calls = new List<string>();

            public void BeforeDeserialize(object instance) { calls.Add("before"); }
            public void AfterDeserialize(object instance) { calls.Add("after"); }
            public void BeforeSetValue(object instance, ushort memberId, bool validMemberId) { calls.Add("set " + memberId + " " + validMemberId); }
            public void AfterSetValue(object instance, ushort memberId, bool validMemberId)
            {
                calls.Add("done " + memberId + " " + validMemberId + " " + ((Versioned)instance).tutorialVersion);
            }
        }

        private class NewerVersioned
        {
            [Spark.Member(95)] public int tutorialVersion;
            [Spark.Member(101)] public bool arenaTutorialCompleted;
        }

        // UserStats tells a member that was read from one left at its default by these calls.
        [Fact]
        public void Callbacks_ReportEveryMemberReadAndWhetherTheTypeHasIt()
        {
            var read = Spark.Deserialize<Versioned>(Spark.Serialize(new NewerVersioned { tutorialVersion = 3, arenaTutorialCompleted = true }));
            Assert.Equal(new[] { "before", "set 95 True", "done 95 True 3", "set 101 False", "done 101 False 3", "after" }, read.calls);

            var older = Spark.Deserialize<Versioned>(Spark.Serialize(new OldSave()));
            Assert.Equal(new[] { "before", "set 1 False", "done 1 False 9", "set 2 False", "done 2 False 9", "set 4 False", "done 4 False 9", "after" }, older.calls);
        }

        // Kontagent overwrites its cache with one byte after loading and relies on reading that
        // byte back to fail.
        [Fact]
        public void TruncatedData_Throws()
        {
            Assert.ThrowsAny<EndOfStreamException>(() => Spark.Deserialize<AssetBundleData>(new byte[1]));
            byte[] whole = Spark.Serialize(new AssetBundleData { CDNServer = "cdn.example" });
            Assert.ThrowsAny<EndOfStreamException>(() => Spark.Deserialize<AssetBundleData>(new ArraySegment<byte>(whole, 0, whole.Length - 3).ToArray()));
        }
    }
}
