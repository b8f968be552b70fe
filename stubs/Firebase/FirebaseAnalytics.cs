// Stand-in for the Firebase Analytics plug-in (Firebase.Analytics): an event is printed instead of
// being sent.
using System;

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        public static void LogEvent(string name)
        {
            Console.WriteLine("firebase: " + name);
        }
    }
}
