// Stand-in for Firebase Auth (sign-in): email/password and Facebook accounts kept with the database replacement's data (a hidden section of its store and file), Firebase's error messages; the signed-in user is remembered on the device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Firebase.Database;

namespace Firebase.Auth
{
    public class FirebaseUser
    {
        public string UserId { get; }
        public string DisplayName { get; }
        public string Email { get; }

        internal FirebaseUser(string userId, string displayName, string email) { UserId = userId; DisplayName = displayName; Email = email; }
    }

    public class Credential
    {
        internal string facebookToken;
    }

    public static class FacebookAuthProvider
    {
        public static Credential GetCredential(string accessToken) { return new Credential { facebookToken = accessToken }; }
    }

    public class FirebaseAuth
    {
        static readonly object gate = new object();
        static FirebaseAuth instance;
        static readonly Random rng = new Random();

        // A new start of the player signs in again from the device's remembered session.
        static FirebaseAuth() { UnityEngine.Engine.ResetActions.Add(() => { lock (gate) instance = null; }); }

        public static FirebaseAuth DefaultInstance { get { lock (gate) return instance ?? (instance = new FirebaseAuth()); } }

        public FirebaseUser CurrentUser { get; private set; }

        static string SessionFile { get { return Path.Combine(UnityEngine.Application.persistentDataPath, "firebase", "auth-user.txt"); } }

        FirebaseAuth()
        {
            if (File.Exists(SessionFile)) CurrentUser = Lookup(File.ReadAllText(SessionFile).Trim());
        }

        public Task<FirebaseUser> CreateUserWithEmailAndPasswordAsync(string email, string password)
        {
            return SignIn(accounts =>
            {
                email = CheckEmail(email);
                CheckPassword(password);
                if (password.Length < 6) throw new FirebaseException("The given password is invalid. [ Password should be at least 6 characters ]");
                if (Find(accounts, "email", email) != null) throw new FirebaseException("The email address is already in use by another account.");
                string uid = NewUid(accounts);
                accounts[uid] = new Dictionary<string, object> { { "email", email }, { "password", Hash(uid, password) } };
                return uid;
            });
        }

        public Task<FirebaseUser> SignInWithEmailAndPasswordAsync(string email, string password)
        {
            return SignIn(accounts =>
            {
                email = CheckEmail(email);
                CheckPassword(password);
                string uid = Find(accounts, "email", email);
                if (uid == null) throw new FirebaseException("There is no user record corresponding to this identifier. The user may have been deleted.");
                object hash;
                if (!((Dictionary<string, object>)accounts[uid]).TryGetValue("password", out hash) || (string)hash != Hash(uid, password))
                    throw new FirebaseException("The password is invalid or the user does not have a password.");
                return uid;
            });
        }

        // One account per Facebook user (the one the token was given to by the Facebook stand-in).
        public Task<FirebaseUser> SignInWithCredentialAsync(Credential credential)
        {
            return SignIn(accounts =>
            {
                // Only tokens handed out by the Facebook stub are accepted; Firebase takes
                // credentials from any provider and checks them with that provider.
                Dictionary<string, object> fb = credential == null ? null : Facebook.Unity.FB.UserOfToken(credential.facebookToken);
                if (fb == null) throw new FirebaseException("The supplied auth credential is malformed or has expired.");
                string fbId = Convert.ToString(fb["id"]);
                string uid = Find(accounts, "facebookId", fbId);
                if (uid != null) return uid;
                object mail;
                string email = fb.TryGetValue("email", out mail) && mail != null ? mail.ToString().Trim().ToLowerInvariant() : null;
                if (email != null && Find(accounts, "email", email) != null)
                    throw new FirebaseException("An account already exists with the same email address but different sign-in credentials. Sign in using a provider associated with this email address.");
                uid = NewUid(accounts);
                var account = new Dictionary<string, object> { { "facebookId", fbId } };
                object name;
                if (fb.TryGetValue("name", out name) && name != null) account["displayName"] = name.ToString();
                if (email != null) account["email"] = email;
                accounts[uid] = account;
                return uid;
            });
        }

        public void SignOut()
        {
            CurrentUser = null;
            if (File.Exists(SessionFile)) File.Delete(SessionFile);
        }

        Task<FirebaseUser> SignIn(Func<Dictionary<string, object>, string> check)
        {
            try
            {
                // The returned task is already complete, or already faulted with the
                // FirebaseException thrown by check; Firebase completes it only once its server
                // has answered.
                FirebaseUser user = Lookup(Db.WithAccounts(check));
                CurrentUser = user;
                Directory.CreateDirectory(Path.GetDirectoryName(SessionFile));
                File.WriteAllText(SessionFile, user.UserId);
                return Task.FromResult(user);
            }
            catch (Exception e) { return Task.FromException<FirebaseUser>(e); }
        }

        static FirebaseUser Lookup(string uid)
        {
            return Db.WithAccounts(accounts =>
            {
                object a;
                if (!accounts.TryGetValue(uid, out a) || !(a is Dictionary<string, object>)) return null;
                var d = (Dictionary<string, object>)a;
                object name, email;
                d.TryGetValue("displayName", out name);
                d.TryGetValue("email", out email);
                return new FirebaseUser(uid, name as string, email as string);
            }, false);
        }

        static string Find(Dictionary<string, object> accounts, string field, string value)
        {
            foreach (var kv in accounts)
            {
                object v;
                if (kv.Value is Dictionary<string, object> && ((Dictionary<string, object>)kv.Value).TryGetValue(field, out v) && Equals(v, value)) return kv.Key;
            }
            return null;
        }

        static string CheckEmail(string email)
        {
            email = (email ?? "").Trim().ToLowerInvariant();
            if (email.Length == 0) throw new FirebaseException("An email address must be provided.");
            int at = email.IndexOf('@');
            if (at <= 0 || email.IndexOf('.', at) < at + 2 || email.EndsWith(".") || email.Contains(" "))
                throw new FirebaseException("The email address is badly formatted.");
            return email;
        }

        static void CheckPassword(string password)
        {
            if (string.IsNullOrEmpty(password)) throw new FirebaseException("A password must be provided.");
        }

        static string NewUid(Dictionary<string, object> accounts)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            lock (rng)
            {
                string uid;
                do uid = new string(Enumerable.Range(0, 28).Select(i => chars[rng.Next(chars.Length)]).ToArray());
                while (accounts.ContainsKey(uid));
                return uid;
            }
        }

        static string Hash(string uid, string password)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(uid + ":" + password)));
        }
    }
}
