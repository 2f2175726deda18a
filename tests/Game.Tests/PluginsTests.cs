using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PluginsTests
    {
        // A card star flies along its path with iTween: the tween calls the card's OnStart by name
        // once its delay is over, moves the card along the path, and its OnComplete destroys the
        // card at the end.
        [Fact]
        public void CreatureCardStarFollowPath_FliesAlongPathAndIsDestroyedAtTheEnd()
        {
            var card = new GameObject("card");
            var star = new GameObject("star");
            var follow = card.AddComponent<CreatureCardStarFollowPath>();
            follow.star = star.transform;
            follow.time = 1f;
            follow.delay = 0f;
            follow.path = new List<Vector3> { new Vector3(10f, 0f, 0f), new Vector3(20f, 0f, 0f) };

            follow.Go();
            for (int i = 0; i < 5; i++)
                Engine.Step(0.1f);

            Assert.InRange(card.transform.localPosition.x, 1f, 19f);
            Assert.Equal(1, card.transform.childCount);

            for (int i = 0; i < 7; i++)
                Engine.Step(0.1f);

            Assert.True(card == null);
            Object.DestroyImmediate(star);
        }
    }
}
