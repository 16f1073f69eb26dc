// Stand-in for Esri ArcGIS Runtime 10.2 (security): the identity manager keeps credentials added to
// it, but it cannot sign in anywhere, so generating a token always fails.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Esri.ArcGISRuntime.Security
{
    public class TokenCredential
    {
    }

    public class GenerateTokenOptions
    {
    }

    public class IdentityManager
    {
        private readonly List<TokenCredential> _credentials = new List<TokenCredential>();

        public static IdentityManager Current { get; } = new IdentityManager();

        public Task<TokenCredential> GenerateCredentialAsync(string url, string userName, string password, GenerateTokenOptions generateTokenOptions)
        {
            var result = new TaskCompletionSource<TokenCredential>();
            result.SetException(new InvalidOperationException("The ArcGIS Runtime stand-in cannot sign in to " + url + "."));
            return result.Task;
        }

        public void AddCredential(TokenCredential credential)
        {
            _credentials.Add(credential);
        }
    }
}
