using System;
using System.IO;
using System.Linq;
using System.Threading;
using SharpCompress.Compressors.LZMA;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The game's own infrastructure: LZMA unpacking and the object pool.
    /// </summary>
    [Collection("Engine")]
    public class MiscTests
    {
        // Packed as the image server packs a file: the 5 bytes of LZMA properties, the unpacked
        // length as 8 bytes little-endian, then the LZMA stream.
        private static byte[] Pack(byte[] data)
        {
            var packed = new MemoryStream();
            var body = new MemoryStream();
            byte[] properties;
            using (var encoder = new LzmaStream(new LzmaEncoderProperties(), false, body))
            {
                encoder.Write(data, 0, data.Length);
                properties = encoder.Properties;
            }
            packed.Write(properties, 0, properties.Length);
            packed.Write(BitConverter.GetBytes((long)data.Length), 0, 8);
            byte[] stream = body.ToArray();
            packed.Write(stream, 0, stream.Length);
            return packed.ToArray();
        }

        private static void WaitFor(LZMAHelper helper)
        {
            for (int i = 0; i < 500 && helper.processing; i++)
                Thread.Sleep(10);
            Assert.False(helper.processing);
        }

        [Fact]
        public void LZMAHelper_UnpacksWhatTheEncoderPacked()
        {
            byte[] data = Enumerable.Range(0, 50000).Select(i => (byte)(i * 7 % 251)).ToArray();

            LZMAHelper.Instance.DecompressParallel(Pack(data));
            WaitFor(LZMAHelper.Instance);

            Assert.True(LZMAHelper.Instance.successful);
            Assert.Equal(data, LZMAHelper.Instance.result);
        }

        // A cut-off download must be reported as failed, not handed on as an image.
        [Fact]
        public void LZMAHelper_ReportsFailureForCutOffData()
        {
            byte[] data = Enumerable.Range(0, 50000).Select(i => (byte)(i * 13 % 253)).ToArray();
            byte[] packed = Pack(data);

            LZMAHelper.Instance.DecompressParallel(packed.Take(packed.Length / 2).ToArray());
            WaitFor(LZMAHelper.Instance);

            Assert.False(LZMAHelper.Instance.successful);
        }

        [Fact]
        public void Pooler_HandsOutAGivenBackInstanceAgain()
        {
            var prefab = new GameObject("pooled_effect_" + Guid.NewGuid().ToString("N"));
            ObjectPool pool = GameObjectPooler.instance;
            Assert.False(pool.hasEntryFor(prefab));

            pool.instantiate(prefab, 2);
            Assert.True(pool.hasEntryFor(prefab));

            GameObject first = pool.getInstance(prefab, new Vector3(1f, 2f, 3f));
            Assert.True(first.activeSelf);
            Assert.Equal(new Vector3(1f, 2f, 3f), first.transform.position);
            Assert.True(pool.isFromPool(first));

            pool.returnInstanceOrDestroy(first);
            Assert.False(first.activeSelf);

            GameObject again = pool.getInstance(prefab, Vector3.zero);
            Assert.Same(first, again);
            Assert.True(again.activeSelf);
        }

        // What did not come from the pool is destroyed, after the pool's one second, and a
        // delayed return waits its delay before the object goes back.
        [Fact]
        public void Pooler_DestroysForeignObjects_AndReturnsAfterTheDelay()
        {
            var prefab = new GameObject("pooled_bubble_" + Guid.NewGuid().ToString("N"));
            ObjectPool pool = GameObjectPooler.instance;
            pool.instantiate(prefab, 1);
            GameObject pooled = pool.getInstance(prefab, Vector3.one);
            var foreign = new GameObject("not_pooled");

            pool.returnInstanceOrDestroy(foreign);
            pool.returnInstanceOrDestroy(pooled, 0.5f);

            for (int i = 0; i < 3; i++)
                Engine.Step(0.1f); // t = 0.3
            Assert.True(pooled.activeSelf);

            for (int i = 0; i < 4; i++)
                Engine.Step(0.1f); // t = 0.7
            Assert.False(pooled.activeSelf);
            Assert.False(foreign == null);
            Assert.Same(pooled, pool.getInstance(prefab, Vector3.zero));

            for (int i = 0; i < 5; i++)
                Engine.Step(0.1f); // t = 1.2
            Assert.True(foreign == null);
        }

        // A custom tween whose end starts the next one: each ends once, and the first is not
        // run again.
        [Fact]
        public void TgTween_CustomTweenChainedFromOnComplete_EachEndsOnce()
        {
            int firstEnds = 0, secondEnds = 0;
            TgTween.Custom(TgTween.GetRandomId(), 0.2f, 0.0f, false, null, null, () =>
            {
                firstEnds++;
                TgTween.Custom(TgTween.GetRandomId(), 0.2f, 0.0f, false, null, null, () => secondEnds++);
            });

            for (int i = 0; i < 10; i++)
                Engine.Step(0.1f);

            Assert.Equal(1, firstEnds);
            Assert.Equal(1, secondEnds);
        }

        // The test bot's state machine enters the first state it is sent to, and runs it.
        [Fact]
        public void BotStateMachine_FirstChangeEntersTheState()
        {
            var machine = new Testing.BotStateMachine();
            machine.initialize();

            machine.changeState(Testing.BotState.Unauthorized);
            machine.execute();
            machine.changeState(Testing.BotState.Authorized);
            machine.execute();
        }
    }
}
