// Stand-in for Android.Content.Context and ContextWrapper (the system services are in Content/SystemServices.cs).
namespace Android.Content
{
    public abstract partial class Context : Java.Lang.Object
    {
        public virtual Context ApplicationContext => Android.App.Application.Context;
    }

    public class ContextWrapper : Context
    {
    }
}
