// Stand-in for the Firebase SDK's core (FirebaseApp, editor set-up calls): nothing to set up here; plus the error type the replacements fail tasks with.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Firebase
{
    public class FirebaseApp
    {
        public static FirebaseApp DefaultInstance { get; } = new FirebaseApp();
    }

    public class FirebaseException : Exception
    {
        public FirebaseException(string message) : base(message) { }
    }

    // Runs an action on a later turn of the caller's scheduler (the engine's main thread), as SDK callbacks arrive.
    internal static class Later
    {
        public static Task Post(Action action)
        {
            return Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Current);
        }
    }
}

namespace Firebase.Unity.Editor
{
    public static class FirebaseEditorExtensions
    {
        public static void SetEditorDatabaseUrl(this FirebaseApp app, string databaseUrl) { }
        public static void SetEditorP12FileName(this FirebaseApp app, string p12Filename) { }
        public static void SetEditorServiceAccountEmail(this FirebaseApp app, string email) { }
        public static void SetEditorP12Password(this FirebaseApp app, string password) { }
    }
}
