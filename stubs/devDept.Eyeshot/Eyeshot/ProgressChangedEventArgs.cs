// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;

namespace devDept.Eyeshot
{
    /// <summary>Progress of a job: percent done and its text.</summary>
    public class ProgressChangedEventArgs : EventArgs
    {
        public int Progress { get; }
        public string Text { get; }

        public ProgressChangedEventArgs(int progress, string text)
        {
            Progress = progress;
            Text = text;
        }
    }
}
