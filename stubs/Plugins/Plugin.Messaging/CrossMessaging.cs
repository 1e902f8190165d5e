// Stand-in for the Xam.Plugins.Messaging package, which is not served here: this machine has
// no phone, so the number and name of each call are written to stdout.
using System;

namespace Plugin.Messaging
{
    public static class CrossMessaging
    {
        public static Messaging Current { get; } = new Messaging();
    }

    public class Messaging
    {
        public PhoneDialer PhoneDialer { get; } = new PhoneDialer();
    }

    public class PhoneDialer
    {
        public bool CanMakePhoneCall
        {
            get { return true; }
        }

        public void MakePhoneCall(string number, string name)
        {
            Console.WriteLine("Phone: calling {0} ({1})", number, name);
        }
    }
}
