// Stands in for DotNetOpenAuth.OAuth2's authorization state and server description, as the Google client uses them.
using System.Collections.Generic;

namespace DotNetOpenAuth.OAuth2
{
    public interface IAuthorizationState
    {
        HashSet<string> Scope { get; }
        string AccessToken { get; set; }
        string RefreshToken { get; set; }
    }

    public class AuthorizationState : IAuthorizationState
    {
        public AuthorizationState(IEnumerable<string> scopes)
        {
            this.Scope = scopes == null ? new HashSet<string>() : new HashSet<string>(scopes);
        }

        public HashSet<string> Scope { get; private set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
    }

    public class AuthorizationServerDescription
    {
    }
}
