// Stand-in for Android.App.Application: the process's application context and its main thread.
using System.Threading;

namespace Android.App
{
    public class Application : Android.Content.ContextWrapper
    {
        public static Android.Content.Context Context { get; } = new Application();

        // The main (UI) thread's context; the phone sets it when it starts its main loop.
        public static SynchronizationContext SynchronizationContext { get; set; }

        public override Android.Content.Context ApplicationContext => this;

        // Not an Android API: runs the action on the main thread, as a Handler on the main looper does.
        public static void Post(System.Action action)
        {
            if (SynchronizationContext == null)
                action();
            else
                SynchronizationContext.Post(_ => action(), null);
        }
    }
}
