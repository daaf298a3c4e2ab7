using System;
using System.Linq;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.ViewModels;
using Xunit;

namespace Lantedor.Tests.ScMobileCore
{
    [Collection("ScMobileCore")]
    public class LoginTests
    {
        [Fact]
        public async Task ServerVersionAndLinkTest_AnswerOverHttp_HttpsFailsOnTls()
        {
            ScMobileSetup.Setup();
            using (var server = new FakeMobileServer())
            {
                server.Xml("GET ServerApiVersion", "<rsp status=\"ok\"><apiVersion>5.10</apiVersion></rsp>");
                server.Routes["GET Test"] = (c, r) => FakeMobileServer.Reply(c, 200, "text/html", "<html><body>ok</body></html>");
                var vm = new LoginViewModel { Server = server.Address };

                var version = await vm.GetServerApiVersionAsync();
                Assert.True(version.Item1.Succeeded);
                Assert.Equal("5.10", version.Item1.Result.ApiVersion);
                Assert.False(version.Item2); // the answer came over http

                Assert.True((await vm.TestLinkAsync()).Succeeded);

                // https to a plain http server fails on TLS; with ForceSsl only that attempt is made.
                vm.ForceSsl = true;
                var secure = await vm.GetServerApiVersionAsync();
                // A TLS handshake against a plain http listener surfaces as
                // CertificateErrorException.
                Assert.IsType<CertificateErrorException>(secure.Item1.Error);
                // Item2 is true because the attempt was made over https.
                Assert.True(secure.Item2);
            }
        }

        [Fact]
        public async Task Login_SendsTheLoginDocument_SavesTheServer_ThenLogoutSendsTheSession()
        {
            ScMobileSetup.Setup();
            using (var server = new FakeMobileServer())
            {
                server.Xml("POST users", "<rsp status=\"ok\"><sessionId>S-1</sessionId><apiVersion>5.10</apiVersion></rsp>");
                var vm = new LoginViewModel { Server = server.Address, Username = "admin", Password = "secret" };

                // useSsl false so the plain http fake server is reached.
                var result = await vm.LoginAsync(useSsl: false);

                Assert.True(result.Succeeded, result.Error?.ToString());
                Assert.Equal("S-1", ScMobileSetup.Auth.ConnectionInfo.MobileSession.Id);
                var login = server.Seen("POST", "users").Single();
                Assert.Equal("login", login.Query["action"]);
                // Login sends HTTP Basic credentials: username:password, UTF-8 encoded and then
                // base64. Later calls use the SessionId scheme.
                Assert.Equal("Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("admin:secret")), login.Headers["Authorization"]);
                var doc = System.Xml.Linq.XElement.Parse(login.Body);
                Assert.Equal("login", doc.Name.LocalName);
                Assert.Equal("device-007", (string)doc.Element("device").Attribute("id"));
                Assert.NotNull(doc.Element("security").Attribute("passwordcheck"));
                // Only a successful login records the address as the last logon.
                Assert.Equal(server.Address, vm.ConfigStore.ServerConfigurations.LastLogon);

                var logout = await ScMobileSetup.Auth.LogoutAsync();
                Assert.True(logout.Succeeded, logout.Error?.ToString());
                // The logout must be the last request the server saw.
                var sent = server.Requests.Last();
                Assert.Equal("logout", sent.Query["action"]);
                Assert.Equal("SessionId S-1", sent.Headers["Authorization"]);
                Assert.Null(ScMobileSetup.Auth.ConnectionInfo);
            }
        }

        [Fact]
        public async Task Login_WrongPasswordAndUnreachableServer_AreFailedResults()
        {
            ScMobileSetup.Setup();
            using (var server = new FakeMobileServer())
            {
                // A fail document inside an HTTP 200. IsHttpError is therefore false, and
                // ErrorCode is read from the document.
                server.Xml("POST users", "<rsp status=\"fail\"><error code=\"1000\"><message>Invalid credentials</message></error></rsp>");
                var vm = new LoginViewModel { Server = server.Address, Username = "admin", Password = "wrong" };

                var wrong = await vm.LoginAsync(false);

                var error = Assert.IsType<RestApiResponseException>(wrong.Error);
                Assert.Equal(1000, error.ErrorCode);
                Assert.False(error.IsHttpError);
                Assert.Null(ScMobileSetup.Auth.ConnectionInfo);
                // A failed login must save no server configuration.
                Assert.Empty(vm.ConfigStore.ServerConfigurations.Configurations);
            }

            // FreePort gives a port with no listener, so this is a connection failure, not a
            // refusal document.
            var unreachable = new LoginViewModel { Server = "127.0.0.1:" + FakeMobileServer.FreePort(), Username = "admin", Password = "pw" };
            Assert.IsType<ConnectionErrorException>((await unreachable.LoginAsync(false)).Error);
            Assert.False((await unreachable.GetServerApiVersionAsync()).Item1.Succeeded);
        }

        [Fact]
        public async Task RenamingTheLastServer_KeepsItAsTheLastServer()
        {
            ScMobileSetup.Setup();
            using (var server = await ScMobileSetup.LoggedInServer())
            {
                // LastConfiguration is the server that LoggedInServer logged into.
                var vm = new LoginViewModel();
                var config = vm.ServerConfigs.LastConfiguration;
                config.AddressFriendlyName = "Head office";

                vm.UpdateConfiguration(config);

                // A fresh store reads what was persisted. This checks that the rename was saved
                // and that LastLogon still holds the address, not the friendly name.
                var reopened = new Lantedor.ScMobile.Core.SecurityCenterPersistentStore().ServerConfigurations;
                Assert.Equal(server.Address, reopened.LastLogon);
                Assert.Equal("Head office", reopened.LastConfiguration.AddressFriendlyName);
            }
        }

        [Fact]
        public async Task ReLogin_AfterALogout_EndsAndTheNextSessionStillLogsInAgain()
        {
            ScMobileSetup.Setup();
            using (var server = await ScMobileSetup.LoggedInServer())
            {
                var connectionId = ScMobileSetup.Auth.ConnectionId;
                Assert.True((await ScMobileSetup.Auth.LogoutAsync()).Succeeded);

                // A call still under way meets the expired session after the logout.
                var relogin = ScMobileSetup.Auth.ReLoginAsync(connectionId, null, System.Threading.CancellationToken.None);
                Assert.Same(relogin, await Task.WhenAny(relogin, Task.Delay(TimeSpan.FromSeconds(10))));
                Assert.False(relogin.Result.Succeeded);

                // The user logs in again; when that session expires, the next call logs in again.
                Assert.True((await new LoginViewModel { Server = server.Address, Username = "admin", Password = "pw" }.LoginAsync(false)).Succeeded);
                server.Xml("POST users", "<rsp status=\"ok\"><sessionId>S-43</sessionId><apiVersion>5.10</apiVersion></rsp>");
                // Passing the current connection id and info, the re-login succeeds with the
                // session id answered above.
                var again = ScMobileSetup.Auth.ReLoginAsync(ScMobileSetup.Auth.ConnectionId, ScMobileSetup.Auth.ConnectionInfo, System.Threading.CancellationToken.None);
                Assert.Same(again, await Task.WhenAny(again, Task.Delay(TimeSpan.FromSeconds(10))));
                Assert.Equal("S-43", again.Result.Result.SessionId);
            }
        }
    }
}
