// Stand-in for Acr.UserDialogs: progress dialogs stay on the phone's screen from Show until Hide or Dispose, and are told
// once as they open, since many close before the screen is printed; toasts are shown once. Both are drawn on the main
// thread, as the Android build does.
using System;
using System.Collections.Generic;
using Android.App;

namespace Acr.UserDialogs
{
    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new PhoneUserDialogs();

        // The dialogs are drawn by the phone (SystemUi), which needs no activity to draw on.
        public static void Init(Activity activity)
        {
        }
    }

    public interface IUserDialogs
    {
        IProgressDialog Progress(ProgressDialogConfig config);
        void HideLoading();
        IDisposable Toast(string message, TimeSpan? dismissTimer = null);
    }

    public interface IProgressDialog : IDisposable
    {
        void Show();
        void Hide();
    }

    public class ProgressDialogConfig
    {
        public string Title { get; set; }
        public bool IsDeterministic { get; set; }
    }

    class PhoneUserDialogs : IUserDialogs
    {
        internal readonly List<ProgressDialog> Shown = new List<ProgressDialog>();

        public IProgressDialog Progress(ProgressDialogConfig config) => new ProgressDialog(this, config.Title);

        public void HideLoading()
        {
            foreach (var progress in Shown.ToArray())
                progress.Hide();
        }

        // A toast is a one-off message, so the handle returned is a dialog never shown: disposing it hides nothing.
        public IDisposable Toast(string message, TimeSpan? dismissTimer = null)
        {
            Application.Post(() => SystemUi.Show("toast: " + message));
            return new ProgressDialog(this, null);
        }
    }

    class ProgressDialog : IProgressDialog
    {
        readonly PhoneUserDialogs owner;
        readonly SystemDialog dialog;

        public ProgressDialog(PhoneUserDialogs owner, string title)
        {
            this.owner = owner;
            dialog = new SystemDialog { Text = title };
        }

        public void Show()
        {
            if (owner.Shown.Contains(this))
                return;
            owner.Shown.Add(this);
            Application.Post(() =>
            {
                dialog.Open();
                SystemUi.Show("progress: " + dialog.Text);
            });
        }

        public void Hide()
        {
            if (owner.Shown.Remove(this))
                Application.Post(dialog.Close);
        }

        public void Dispose() => Hide();
    }
}
