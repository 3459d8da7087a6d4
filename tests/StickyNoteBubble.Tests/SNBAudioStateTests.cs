/*
 * Checks the audio state stack. An empty stack reads Stop from both Peek and Pop without raising
 * StateChanged, and each Push and each Pop of a pushed state raises it once. Reset together with
 * the Pop that follows raises two more. The assembly attribute turns off parallel runs for all
 * these tests, which share static state such as the mouse button and the coordinator's notes.
 */
using System;
using MS.Internal.Annotations.Component;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StickyNoteBubble.Tests
{
    public class SNBAudioStateTests
    {
        [Fact]
        public void StackOfStatesTellsEachChangeAndReadsStopWhenEmpty()
        {
            SNBAudioState state = new SNBAudioState();
            int changes = 0;
            state.StateChanged += delegate { changes++; };

            Assert.Equal(SNBAudioState.State.Stop, state.Peek());
            Assert.Equal(SNBAudioState.State.Stop, state.Pop());
            Assert.Equal(0, changes);

            state.Push(SNBAudioState.State.Play);
            state.Push(SNBAudioState.State.Pause);
            Assert.Equal(SNBAudioState.State.Pause, state.Peek());
            Assert.Equal(SNBAudioState.State.Pause, state.Pop());
            Assert.Equal(SNBAudioState.State.Play, state.Peek());
            Assert.Equal(3, changes);

            state.Reset();
            Assert.Equal(SNBAudioState.State.Stop, state.Pop());
            Assert.Equal(5, changes);
            Assert.Equal(SNBAudioState.State.Stop, state.Pop());
            Assert.Equal(5, changes);
        }
    }
}
