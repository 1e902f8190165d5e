// Stand-in for the Plugin.MediaManager package, which is not served here: there is no media
// player on this machine, so stopping it is written to stdout.
using System;
using System.Threading.Tasks;

namespace Plugin.MediaManager
{
    public static class CrossMediaManager
    {
        public static MediaManager Current { get; } = new MediaManager();
    }

    public class MediaManager
    {
        public Task Stop()
        {
            Console.WriteLine("MediaManager: stopped");
            return Task.CompletedTask;
        }
    }
}
