// Not an Android API: the phone's screen as the stand-ins draw on it. Dialogs stay over the app until answered or
// dismissed (alerts, progress, permission requests); one-off messages (toasts, notifications, opened links) are shown
// once, as they happen.
using System;
using System.Collections.Generic;

namespace Android.App
{
    public static class SystemUi
    {
        public static event Action<string> Shown;

        // Topmost last.
        public static readonly List<SystemDialog> Dialogs = new List<SystemDialog>();

        public static void Show(string text) => Shown?.Invoke(text);
    }

    public class SystemDialog
    {
        public string Text { get; set; }
        public string[] Buttons { get; set; } = new string[0];
        public Action<string> Answered { get; set; }

        public SystemDialog Open()
        {
            SystemUi.Dialogs.Add(this);
            return this;
        }

        public void Close() => SystemUi.Dialogs.Remove(this);

        public void Answer(string button)
        {
            Close();
            Answered?.Invoke(button);
        }
    }
}
