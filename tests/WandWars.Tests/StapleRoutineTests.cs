/*
 * Drives the routine helpers frame by frame through FrameRunner: sequences of steps and waits,
 * delayed calls, tagged routines, routines tied to an owner object, the singleton lookup and
 * starts queued until after the physics step. Each test calls FrameRunner.Reset first, and its
 * timing checks read Time.time as counted from there. Checks on FrameRunner.Errors see only that
 * test's frames.
 */
using System.Collections;
using Staple;
using UnityEngine;
using Xunit;

namespace WandWars.Tests
{
    public class StapleRoutineTests
    {
        /// <summary>
        /// An empty component whose only use is to own the routines started on its object.
        /// </summary>
        private class Host : MonoBehaviour
        {
        }

        [Fact]
        public void SequenceRunsItsStepsInTurnToItsEnd()
        {
            FrameRunner.Reset();
            Transform effect = new GameObject("swap effect").transform;
            var sequence = new RoutineSequence<Transform>(effect);
            sequence.Add(t => t.ScaleFrom(Vector3.zero, 0.5f, EaseType.QuadOut));
            sequence.AddWait(0.25f);
            sequence.Add(t => t.ScaleTo(Vector3.zero, 0.5f, EaseType.BackIn));
            sequence.Add(t => Object.Destroy(t.gameObject));
            sequence.Start();
            // The first step runs as Start is called, so the scale-from has already set zero
            // before any frame passes.
            Assert.Equal(Vector3.zero, effect.localScale);

            Assert.True(FrameRunner.RunUntil(() => effect.localScale == Vector3.one, 60));
            Assert.InRange(Time.time, 0.5f, 0.55f);
            // Twelve frames still fall inside the 0.25 s wait, so the scale holds at one.
            FrameRunner.Run(12);
            Assert.Equal(Vector3.one, effect.localScale);
            // Six more frames pass the wait, and the BackIn ease first swings the scale above one
            // before it shrinks.
            FrameRunner.Run(6);
            Assert.True(effect.localScale.x > 1f);

            Assert.True(FrameRunner.RunUntil(() => effect == null, 60));
            // 0.5 s up, a 0.25 s wait and 0.5 s down put the destroy step at about 1.25 s.
            Assert.InRange(Time.time, 1.25f, 1.32f);
            Assert.Empty(FrameRunner.Errors);
        }

        [Fact]
        public void SequenceOfRoutinesGoesOnFromWhereTheLastLeftAndStops()
        {
            FrameRunner.Reset();
            var display = new GameObject("score").AddComponent<Host>();
            var pop = new RoutineSequence(display, Auto.ScaleTo(display.transform, 2f * Vector3.one, 0.2f), Auto.ScaleTo(display.transform, Vector3.one, 0.4f));
            pop.Start();

            Assert.True(FrameRunner.RunUntil(() => display.transform.localScale == 2f * Vector3.one, 20));
            FrameRunner.Run(3);
            float x = display.transform.localScale.x;
            // The 0.4 s shrink back has begun, so three frames in, x sits a little under 2.
            Assert.InRange(x, 1.7f, 1.95f);
            pop.Stop();
            FrameRunner.Run(30);
            // Stop freezes the object part-way, and thirty more frames leave x where it was.
            Assert.Equal(x, display.transform.localScale.x);
        }

        [Fact]
        public void ExecuteAfterActsOnceAfterTheDelayAndNotOnceItsObjectIsGone()
        {
            FrameRunner.Reset();
            Transform sprite = new GameObject("pickup").transform;
            Transform gone = new GameObject("gone").transform;
            int calls = 0, goneCalls = 0;
            sprite.ExecuteAfter(0.5f, () => calls++);
            gone.ExecuteAfter(0.5f, () => goneCalls++);
            // The object is gone before its delay runs out, so its call must never run, and no
            // error may be logged.
            Object.Destroy(gone.gameObject);

            Assert.True(FrameRunner.RunUntil(() => calls > 0, 60));
            Assert.InRange(Time.time, 0.5f, 0.52f);
            FrameRunner.Run(60);
            Assert.Equal(1, calls);
            Assert.Equal(0, goneCalls);
            Assert.Empty(FrameRunner.Errors);
        }

        [Fact]
        public void TaggedRoutinesStopByTagAndCountAsRunningUntilTheyEnd()
        {
            FrameRunner.Reset();
            var entity = new GameObject("entity").AddComponent<Host>();
            bool hexEnded = false, wololoEnded = false;
            // The tag can be given before or after the routine, and both forms are used here.
            entity.StartRoutine("hex", Wait(0.5f, () => hexEnded = true));
            entity.StartRoutine(Wait(0.2f, () => wololoEnded = true), "wololo");
            Assert.True(entity.AnyRoutinesRunning("hex"));

            entity.StopAllRoutines("hex");
            Assert.False(entity.AnyRoutinesRunning("hex"));
            // With no tag, the query counts the wololo routine, which the hex stop left alone.
            Assert.True(entity.AnyRoutinesRunning());

            FrameRunner.Run(60);
            Assert.False(hexEnded);
            Assert.True(wololoEnded);
            // A routine that reaches its end stops counting as running without being stopped.
            Assert.False(entity.AnyRoutinesRunning());
        }

        [Fact]
        public void RoutineEndsWithItsOwner()
        {
            FrameRunner.Reset();
            Transform fence = new GameObject("fence").transform;
            int steps = 0;
            new Routine(fence, Count(() => steps++));
            FrameRunner.Run(5);
            // The routine takes its first step on construction and one per frame after that: 1 + 5
            // = 6.
            Assert.Equal(6, steps);

            Object.Destroy(fence.gameObject);
            FrameRunner.Run(5);
            // Destroy takes effect only at the end of a frame, so one more step runs (7), and none
            // after it.
            Assert.Equal(7, steps);
        }

        [Fact]
        public void SingletonFindsItsObjectOrMakesOne()
        {
            FrameRunner.Reset();
            PhysicsHelper helper = Singleton<PhysicsHelper>.Instance;
            // With no such object in the scene, Instance makes one under this name.
            Assert.Equal("physics_helper", helper.gameObject.name);
            Assert.Same(helper, PhysicsHelper.Instance);

            Object.Destroy(helper.gameObject);
            FrameRunner.Step();
            var placed = new GameObject("placed").AddComponent<PhysicsHelper>();
            // After the made object is destroyed and a frame passes, Instance finds the placed
            // component instead of making another.
            Assert.Same(placed, PhysicsHelper.Instance);
        }

        [Fact]
        public void CoroutinesQueuedForAfterTheCollisionsAllStartAfterThePhysicsStep()
        {
            FrameRunner.Reset();
            var wall = new GameObject("wall").AddComponent<Host>();
            var started = new bool[3];
            for (int i = 0; i < started.Length; i++)
            {
                int n = i;
                wall.ExecuteAfterCollisions(Count(() => started[n] = true));
            }
            Assert.True(FrameRunner.RunUntil(() => started[0], 5));
            // All three queued starts run in the same frame as the first.
            Assert.All(started, Assert.True);
        }

        private static IEnumerator Wait(float seconds, System.Action then)
        {
            yield return new WaitForSeconds(seconds);
            then();
        }

        /// <summary>
        /// Calls step, then waits a frame, forever; so the number of calls is the number of frames
        /// it has been stepped.
        /// </summary>
        private static IEnumerator Count(System.Action step)
        {
            while (true)
            {
                step();
                yield return null;
            }
        }
    }
}
