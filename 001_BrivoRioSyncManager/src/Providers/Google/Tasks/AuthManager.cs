/*
 * Stores and restores an OAuth 2 authorization state as a single string in key-value storage: the
 * scopes separated by spaces, then CRLF, then the refresh token.
 */
using System;
using System.Linq;
using DotNetOpenAuth.OAuth2;
using BrivoRio.SyncManager.Storage;

namespace BrivoRio.SyncManager.Providers.Google.Tasks
{
    public class AuthManager
    {
        public static AuthorizationState GetCachedRefreshToken(IKeyValueStorage storage, string key)
        {
            string value;
            if (!storage.TryGet(key, out value))
            {
                return null;
            }
            // The first line holds the scopes, and RemoveEmptyEntries drops the leading space the
            // writer leaves. A missing key returns null.
            var parts = value.Split(new[] { "\r\n" }, StringSplitOptions.None);
            var scope = parts[0].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var refreshToken = parts[1];
            return new AuthorizationState(scope)
                       {
                           RefreshToken = refreshToken
                       };
        }

        public static void SetCachedRefreshToken(IKeyValueStorage storage, string key, IAuthorizationState state)
        {
            // Seeding Aggregate with an empty string puts a space before every scope; for example,
            // scopes a and b give " a b".
            var scope = state.Scope.Aggregate(string.Empty, (left, append) => left + " " + append);
            var lines = scope + "\r\n" + state.RefreshToken;
            storage.AddOrUpdate(key, lines);
        }
    }
}
