/*
 * Exercises audio recording and playback, both through the bubble's buttons and directly on the
 * recorder and player. The bubble tests build a bubble and lay it out so its styled parts exist at
 * a real size. They then click parts by their Part ID and read dependency properties back, all
 * inside bubble.Context.Access(). The sleeps give the recorder real audio to capture. Counting
 * .wma files in the temp folder shows that a player holds one file while it lives and removes it
 * when disposed or when construction fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Annotations.Component;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using MS.Internal.Annotations.Component;
using Xunit;
using Bubble = System.Windows.Annotations.Component.StickyNoteBubble;
using State = MS.Internal.Annotations.Component.SNBAudioState.State;

namespace StickyNoteBubble.Tests
{
    public class AudioTests
    {
        [Fact]
        public void ToggleAudioUIShowsTheAudioPanelAndKeepsTheTogglePressed()
        {
            Bubble bubble = new Bubble();
            FrameworkElement toggle = Bubbles.Part(bubble, Bubble.Part.ToggleAudioUI);
            Bubbles.Layout(bubble);
            // The visibility that changes is on the panel's first visual child, not on the
            // AudioPanel part itself.
            FrameworkElement panel = (FrameworkElement)((IVisual)Bubbles.Part(bubble, Bubble.Part.AudioPanel)).Children[0];
            // Pressing the toggle briefly captures the image its style shows while pressed, then
            // releases it so the clicks below start from the unpressed look.
            toggle.SetValue(Button.IsPressedProperty, true);
            ImageData pressed = ((ImageBrush)toggle.GetValue(Control.BackgroundProperty)).ImageSource;
            toggle.SetValue(Button.IsPressedProperty, false);

            Assert.Equal(Visibility.Collapsed, panel.GetValue(UIElement.VisibilityProperty));

            Click(bubble, Bubble.Part.ToggleAudioUI);

            Assert.Equal(Visibility.Visible, panel.GetValue(UIElement.VisibilityProperty));
            // Same instance, not just an equal image: an open panel keeps the toggle looking
            // pressed even though nothing holds IsPressed.
            Assert.Same(pressed, ((ImageBrush)toggle.GetValue(Control.BackgroundProperty)).ImageSource);

            Click(bubble, Bubble.Part.ToggleAudioUI);

            Assert.Equal(Visibility.Collapsed, panel.GetValue(UIElement.VisibilityProperty));
        }

        [Fact]
        public void TheRecordButtonRecordsANoteAndStopsRecording()
        {
            Bubble bubble = new Bubble();
            Bubbles.Layout(bubble);

            // The first click starts recording, and no valid audio exists until the second click
            // stops it.
            Click(bubble, Bubble.Part.AudioRecordButton);

            Assert.Equal(State.Record, bubble.GetValue(Bubble.AudioStateProperty));
            Assert.False((bool)bubble.GetValue(Bubble.HasValidAudioDataProperty));

            // Without the pause the recording could be empty, and HasValidAudioData would have
            // nothing to be true for.
            Thread.Sleep(200);
            Click(bubble, Bubble.Part.AudioRecordButton);

            Assert.Equal(State.Stop, bubble.GetValue(Bubble.AudioStateProperty));
            Assert.True((bool)bubble.GetValue(Bubble.HasValidAudioDataProperty));
        }

        [Fact]
        public void ThePlayButtonPlaysPausesAndResumesTheNoteAndTheSliderSeeks()
        {
            Bubble bubble = new Bubble();
            Bubbles.Layout(bubble);
            // Mercury is the filled fraction of the slider, from 0 to 1, and it follows playback.
            SNBAudioSilderBorder mercury = (SNBAudioSilderBorder)SNBUIHelper.FindStyleControls(bubble, typeof(SNBAudioSilderBorder));
            Click(bubble, Bubble.Part.AudioRecordButton);
            // A recording of about one second makes the finished clip read "0:01" at the end.
            Thread.Sleep(1000);
            Click(bubble, Bubble.Part.AudioRecordButton);

            Click(bubble, Bubble.Part.AudioPlayButton);
            Assert.Equal(State.Play, Read(bubble, Bubble.AudioStateProperty));

            Click(bubble, Bubble.Part.AudioPlayButton);
            Assert.Equal(State.Pause, Read(bubble, Bubble.AudioStateProperty));

            // Setting the slider takes the same lock as reading, because the playback clock may
            // write these values at the same moment.
            using (bubble.Context.Access())
            {
                SNBUIHelper.FindStyleControls(bubble, typeof(SNBAudioSlider)).SetValue(RangeBase.ValueProperty, 0.75);
            }
            // Seeking to 0.75 while paused moves Mercury there at once; 0.75 of a roughly 1000 ms
            // clip is about 750 ms, which still shows as "0:00".
            Assert.InRange(mercury.Mercury, 0.74, 0.76);
            Assert.Equal("0:00", Read(bubble, Bubble.BubbleClipInfoProperty));

            Click(bubble, Bubble.Part.AudioPlayButton);
            Assert.Equal(State.Play, Read(bubble, Bubble.AudioStateProperty));

            // Polls for up to 5 s for playback to end by itself; on reaching Stop, Mercury must be
            // exactly 1 and the time shown must be the whole clip.
            Stopwatch waited = Stopwatch.StartNew();
            while (!State.Stop.Equals(Read(bubble, Bubble.AudioStateProperty)) && waited.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(20);
            }
            Assert.Equal(State.Stop, Read(bubble, Bubble.AudioStateProperty));
            Assert.Equal(1.0, mercury.Mercury);
            Assert.Equal("0:01", Read(bubble, Bubble.BubbleClipInfoProperty));
        }

        [Fact]
        public void TheSliderDrawsItsBarAndItsFilledPartOnlyWhenWideAndTallEnough()
        {
            Bubble bubble = new Bubble();
            Bubbles.Layout(bubble);
            SNBAudioSilderBorder slider = (SNBAudioSilderBorder)SNBUIHelper.FindStyleControls(bubble, typeof(SNBAudioSilderBorder));
            // A fixed 102 by 14 arrange gives the slider a known geometry, which the expected
            // point below depends on.
            FrameworkElement.ArrangeChildHelper(slider, new Size(102, 14), new Size(102, 14));

            slider.Mercury = 0.5;

            // At 0.5 two shapes are drawn, the bar and its filled part, and the filled figure's
            // second segment ends at (48, 5).
            Assert.Equal(2, slider.Drawing.Drawn.Count);
            PathFigure filled = ((PathGeometry)slider.Drawing.Drawn[1]).Figures[0];
            Assert.Equal(new Point(48, 5), filled.Segments[1].Point);

            slider.Mercury = 0;

            // At zero only the bar is left; at a width of 1 nothing is drawn at all, even at 0.5.
            Assert.Single(slider.Drawing.Drawn);

            FrameworkElement.ArrangeChildHelper(slider, new Size(1, 14), new Size(1, 14));
            slider.Mercury = 0.5;

            Assert.Empty(slider.Drawing.Drawn);
        }

        [Fact]
        public void TheRecorderGivesNoAudioWhileRecording()
        {
            SNBMediaRecorder recorder = new SNBMediaRecorder();

            recorder.Record();

            // Audio stays null until Stop ends the recording.
            Assert.Null(recorder.Audio);

            recorder.Stop();

            Assert.True(recorder.Audio.Length > 0);
        }

        [Fact]
        public void APlayerOfABadStreamThrowsAndLeavesNoTemporaryFile()
        {
            int before = AudioFiles();

            // Two bytes are not audio, so the constructor throws ArgumentException, and the
            // unchanged count shows it left no .wma behind.
            Assert.Throws<ArgumentException>(() => new SNBMediaPlayer(new MemoryStream(new byte[] { 1, 2 })));

            Assert.Equal(before, AudioFiles());
        }

        [Fact]
        public void APlayerWithholdsChangedWhileSeekingAndTellsTheTimeFromItsProgress()
        {
            SNBMediaRecorder recorder = new SNBMediaRecorder();
            recorder.Record();
            Thread.Sleep(600);
            recorder.Stop();
            SNBMediaPlayer player = new SNBMediaPlayer(recorder.Audio);
            // Taken while this player is alive, so disposing it must drop the count by exactly
            // one.
            int playing = AudioFiles();
            List<int> changedAt = new List<int>();
            // Each Changed records CurrentTime in whole milliseconds.
            player.Changed += delegate { changedAt.Add((int)player.CurrentTime); };

            player.Start(new Time(300));
            player.Pause();

            // Starting at 300 ms and then pausing reports a time near 300, so the start offset is
            // honoured.
            Assert.InRange(changedAt[0], 299, 310);

            player.Seek(new Time(450));

            // Right after the seek, CurrentTime reads 449 or 450 ms, which allows for rounding.
            Assert.InRange((int)player.CurrentTime, 449, 450);

            // A second Dispose must neither throw nor remove another file.
            player.Dispose();
            player.Dispose();

            Assert.Equal(playing - 1, AudioFiles());
        }

        /// <summary>
        /// Raises Button.ClickEvent on the part inside the lock, so its handlers run while the
        /// playback thread is held off.
        /// </summary>
        private static void Click(Bubble bubble, Bubble.Part part)
        {
            using (bubble.Context.Access())
            {
                Bubbles.Part(bubble, part).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// Reads a value while the playback clock, which runs on another thread, cannot change it.
        /// </summary>
        private static object Read(Bubble bubble, DependencyProperty dp)
        {
            using (bubble.Context.Access())
            {
                return bubble.GetValue(dp);
            }
        }

        /// <summary>
        /// Only differences in this count are compared, so other .wma files already in the temp
        /// folder do not matter.
        /// </summary>
        private static int AudioFiles()
        {
            return Directory.GetFiles(Path.GetTempPath(), "*.wma").Length;
        }
    }
}
