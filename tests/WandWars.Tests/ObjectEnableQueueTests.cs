/*
 * Drives an ObjectEnableQueue through FrameRunner's stepped frames and checks, against Time.time,
 * when each queued object switches: the first on at StartQueue, the second half a second later,
 * the first off a quarter second after that, and the second, whose Disable is false, still on.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace WandWars.Tests
{
    public class ObjectEnableQueueTests
    {
        [Fact]
        public void QueueEnablesEachItemInTurnAndDisablesItAfterItsDelay()
        {
            FrameRunner.Reset();
            var first = new GameObject("first");
            var second = new GameObject("second");
            var host = new GameObject("queue");
            // The host starts inactive so the queue is filled before the component is enabled; the
            // assert after activation expects that enabling to have switched the queued objects
            // off.
            host.SetActive(false);
            var queue = host.AddComponent<ObjectEnableQueue>();
            queue.Queue = new List<ObjectEnableQueue.QueueItem>
            {
                new ObjectEnableQueue.QueueItem { GameObject = first, SecondsToNextItem = 0.5f, DisableDelay = 0.25f },
                new ObjectEnableQueue.QueueItem { GameObject = second, SecondsToNextItem = 0.5f, Disable = false },
            };
            host.SetActive(true);
            Assert.False(first.activeSelf);

            queue.StartQueue();
            Assert.True(first.activeSelf);
            Assert.False(second.activeSelf);

            Assert.True(FrameRunner.RunUntil(() => second.activeSelf, 60));
            Assert.InRange(Time.time, 0.5f, 0.55f);
            Assert.True(first.activeSelf);

            Assert.True(FrameRunner.RunUntil(() => !first.activeSelf, 60));
            Assert.InRange(Time.time, 0.75f, 0.8f);
            FrameRunner.Run(60);
            Assert.True(second.activeSelf);
            Assert.Empty(FrameRunner.Errors);
        }
    }
}
