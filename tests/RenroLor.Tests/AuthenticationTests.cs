/*
 * Logs in through UserManager against the account server that the StandIn fixture runs, then
 * checks that a refresh replaces the access token and that users.json holds the new token. A
 * second test checks that a wrong password or an unknown access token fails with a Forbidden HTTP
 * error rather than a network error.
 */
using System.IO;
using System.Net;
using System.Threading.Tasks;
using RenroLor.Logics.Managers;
using RenroLor.minecraft;
using RenroLor.Models.Users;
using Xunit;

namespace RenroLor.Tests
{
    /// <summary>
    /// Classes in one xUnit collection share a single StandIn instance and run one after another,
    /// so they do not race on the server or the data folder.
    /// </summary>
    [Collection("StandIn")]
    public class AuthenticationTests
    {
        [Fact]
        public async Task LogInThenRefreshSavesTheUser()
        {
            await UserManager.Current.LoginAsync("steve@example.com", "secret");
            var user = UserManager.Current.Data.CurrentUser;
            Assert.Equal("Steve", user.DisplayName);
            Assert.Equal("4566e69fc90748ee8d71d7ba5aa00d20", user.Id);
            Assert.Equal(UserManager.Current.Data.ClientToken.ToMCFormat(), user.ClientToken);
            string firstToken = user.AccessToken;

            await UserManager.Current.RefreshAsync();

            Assert.NotEqual(firstToken, user.AccessToken);
            var saved = JsonHelper.DeserializeObject<UsersData>(File.ReadAllText(MCPaths.getBaseDirectory() + "/users.json"));
            Assert.Equal(user.AccessToken, saved.CurrentUser.AccessToken);
        }

        [Fact]
        public async Task WrongPasswordAndUnknownTokenAreRefused()
        {
            var login = await Assert.ThrowsAsync<Authentication.HttpException>(() =>
                Authentication.LoginAsync("steve@example.com", "wrong", System.Guid.NewGuid()));
            Assert.False(login.IsNetworkError);
            Assert.Equal(HttpStatusCode.Forbidden, login.StatusCode);
            Assert.Contains("Invalid credentials", login.Response);

            var refresh = await Assert.ThrowsAsync<Authentication.HttpException>(() =>
                Authentication.RefreshAsync(new UserData() { AccessToken = "unknown", ClientToken = "client" }));
            Assert.Equal(HttpStatusCode.Forbidden, refresh.StatusCode);
        }
    }
}
