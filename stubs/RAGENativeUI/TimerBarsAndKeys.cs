// Stand-in for RAGENativeUI: timer bars (TimerBarPool, TextTimerBar) printed when they change, and on-screen key ids (InstructionalKey).
using System.Collections.Generic;
using System.Windows.Forms;
using Rage;

namespace RAGENativeUI.Elements
{
    public class TextTimerBar
    {
        public TextTimerBar(string label, string text) { Label = label; Text = text; }

        public string Label { get; set; }
        public string Text { get; set; }
    }

    public class TimerBarPool
    {
        private readonly List<TextTimerBar> bars = new List<TextTimerBar>();

        public void Add(TextTimerBar bar) => bars.Add(bar);

        public void Draw()
        {
            foreach (var bar in bars) Game.PrintChanged("timerbar", bar.Label + " " + bar.Text);
        }
    }
}

namespace RAGENativeUI
{
    // Values are the game's instructional button numbers, e.g. (InstructionalKey)262150.
    public enum InstructionalKey { }

    public static class InstructionalKeyExtensions
    {
        public static string GetId(this InstructionalKey key) => "b_" + (int)key;
        public static string GetInstructionalId(this Keys key) => "t_" + key;
        public static string GetInstructionalId(this ControllerButtons button) => "b_" + button;
    }
}
