/*
 * Stand-in for Plugin.CurrentActivity: the activity the app last named as current.
 */
using Android.App;

namespace Plugin.CurrentActivity
{
    public static class CrossCurrentActivity
    {
        public static CurrentActivity Current { get; } = new CurrentActivity();
    }

    public class CurrentActivity
    {
        public Activity Activity { get; set; }
    }
}
