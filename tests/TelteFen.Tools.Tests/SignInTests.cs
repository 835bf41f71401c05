using System.Net;
using SignInStandIn;

namespace TelteFen.Tools.Tests
{
    // Util.GetMSGraphTokenAsync against the sign-in stand-in of stubs/SignIn, reached through HttpClient.DefaultProxy.
    public sealed class SignInTests : IDisposable
    {
        readonly SignInServer _server = new SignInServer();
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the proxy in force
        /// before it is replaced.
        /// </summary>
        readonly IWebProxy _proxy = HttpClient.DefaultProxy;

        public SignInTests()
        {
            // The value Start returns is used as the proxy port.
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + _server.Start(0));
        }

        public void Dispose()
        {
            HttpClient.DefaultProxy = _proxy;
            _server.Dispose();
        }

        [Fact]
        public async Task GetMSGraphTokenAsync_returns_the_token_of_the_reply()
        {
            var token = await Util.GetMSGraphTokenAsync("contoso-tenant", "collector-app", "secret", "ann@contoso.test", "pass word");

            Assert.Equal("stand-in:contoso-tenant:collector-app:ann@contoso.test", token);
        }

        [Fact]
        public async Task GetMSGraphTokenAsync_gives_no_token_when_sign_in_is_refused()
        {
            Assert.True(string.IsNullOrEmpty(await Util.GetMSGraphTokenAsync("contoso-tenant", "collector-app", "secret", "ann@contoso.test", "")));
        }
    }
}
