/*
 * Checks the Spark binary serializer through round trips: each test serializes one object and
 * reads it back as a given type, so both directions are exercised at once. The cases are a nested
 * collection with a null string and an int list, a null root, a terrain block's four quarters, and
 * members matched by number between two different classes. The rest cover an object-typed root
 * carrying base-class members, the callback sequence while reading, and input cut short.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SharedTypes;
using Xunit;

namespace Game.Tests
{
    public class CoreTests
    {
        // The reply of GameDataBundleServiceProxy, nested in the collection the data sync keeps;
        // and a block of the stack saved with the location (UserData), each quarter in its place.
        [Fact]
        public void SharedTypes_RoundTripWithNestedClassNullMemberAndArray()
        {
            // Ts is beyond int range, so it checks that all 64 bits of the long survive.
            var sent = new AssetBundleDataCollection { Revision = 3, Ts = 1234567890123L };
            sent.GameDataBundle.version = 12;
            // The null member must come back null, not as an empty string.
            sent.GameDataBundle.CDNServer = null;
            sent.GameDataBundle.missionsToRestart = new List<int> { 4, 8 };

            var read = Spark.Deserialize<AssetBundleDataCollection>(Spark.Serialize(sent));

            Assert.Equal(3, read.Revision);
            Assert.Equal(1234567890123L, read.Ts);
            Assert.Equal(12, read.GameDataBundle.version);
            Assert.Null(read.GameDataBundle.CDNServer);
            Assert.Equal(new List<int> { 4, 8 }, read.GameDataBundle.missionsToRestart);
            // A null root round-trips to null.
            Assert.Null(Spark.Deserialize<AssetBundleData>(Spark.Serialize((AssetBundleData)null)));

            var block = Spark.Deserialize<Ether.Block>(Spark.Serialize(new Ether.Block(TerrainType.GLADE, TerrainType.LAKE, TerrainType.NONE, TerrainType.FOREST)));
            // Quarters are compared in the constructor's argument order, p00, p01, p10, p11, so
            // swapping any two fails.
            Assert.Equal(new[] { TerrainType.GLADE, TerrainType.LAKE, TerrainType.NONE, TerrainType.FOREST }, new[] { block.p00, block.p01, block.p10, block.p11 });
        }

        /// <summary>
        /// Fields are matched by member number, not name or position: 1 and 4 exist on both sides,
        /// 2 only here and 3 only in NewSave.
        /// </summary>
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
            // Member 2, a list holding a null, is skipped on reading since NewSave has no member
            // 2; kept and alsoKept take the read values, and added keeps its initializer 99
            // because nothing supplies member 3.
            var upgraded = Spark.Deserialize<NewSave>(Spark.Serialize(old));
            Assert.Equal(5, upgraded.kept);
            Assert.Equal(99, upgraded.added);
            Assert.Equal("x", upgraded.alsoKept);
        }

        private class TriggerLike
        {
            /// <summary>
            /// Numbered 1 in the base class while the derived member uses 100, so the numbers stay
            /// distinct across the hierarchy.
            /// </summary>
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
            // Declared as object, so the writer must use the runtime type TurnTrigger to include
            // both m_completed and m_turn.
            object trigger = new TurnTrigger { Completed = true, Turn = 4 };
            var read = Spark.Deserialize<TurnTrigger>(Spark.Serialize(trigger));
            Assert.True(read.Completed);
            Assert.Equal(4, read.Turn);
        }

        private class Versioned : Spark.ICallbacks
        {
            [Spark.Member(95)] public int tutorialVersion = 9;
            /// <summary>
            /// Not a Spark member, so reading never touches it and it holds only this read's calls.
            /// </summary>
            public readonly List<string> calls = new List<string>();

            public void BeforeDeserialize(object instance) { calls.Add("before"); }
            public void AfterDeserialize(object instance) { calls.Add("after"); }
            public void BeforeSetValue(object instance, ushort memberId, bool validMemberId) { calls.Add("set " + memberId + " " + validMemberId); }
            public void AfterSetValue(object instance, ushort memberId, bool validMemberId)
            {
                // Records tutorialVersion after each set, showing whether the value was stored.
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
            // The data holds members 95 and 101 and Versioned has only 95: 95 is set with valid
            // True and value 3, 101 is reported with valid False and leaves tutorialVersion at 3,
            // all between before and after.
            var read = Spark.Deserialize<Versioned>(Spark.Serialize(new NewerVersioned { tutorialVersion = 3, arenaTutorialCompleted = true }));
            Assert.Equal(new[] { "before", "set 95 True", "done 95 True 3", "set 101 False", "done 101 False 3", "after" }, read.calls);
        }

        // Kontagent overwrites its cache with one byte after loading and relies on reading that
        // byte back to fail.
        [Fact]
        public void TruncatedData_Throws()
        {
            // One byte is too short for a whole AssetBundleData; reading must throw rather than
            // return defaults.
            Assert.ThrowsAny<EndOfStreamException>(() => Spark.Deserialize<AssetBundleData>(new byte[1]));
            byte[] whole = Spark.Serialize(new AssetBundleData { CDNServer = "cdn.example" });
            // Dropping the last three bytes of a valid message must also fail; ThrowsAny accepts
            // EndOfStreamException and its subclasses.
            Assert.ThrowsAny<EndOfStreamException>(() => Spark.Deserialize<AssetBundleData>(new ArraySegment<byte>(whole, 0, whole.Length - 3).ToArray()));
        }
    }
}
