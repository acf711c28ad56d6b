using System.Threading.Tasks;
using RenroLor.minecraft;
using RenroLor.minecraft.DTOs;
using RenroLor.Models.Users;

namespace RenroLor.Logics.Managers
{
    /// <summary>
    /// The saved user and the client token it logs in with.
    /// </summary>
    public class UserManager
    {
        private const string DataFileName = "users.json";

        private static UserManager current;

        public static UserManager Current
        {
            get
            {
                if (current == null)
                    current = new UserManager();
                return current;
            }
        }

        public UsersData Data { get; private set; }

        private UserManager()
        {
            Data = DataFile.Load<UsersData, Legacy.UserManager>(DataFileName, "users.dat", legacy => new UsersData()
            {
                ClientToken = legacy.ClientToken,
                CurrentUser = legacy.CurrentUser == null ? null : new UserData()
                {
                    Id = legacy.CurrentUser.Profile == null ? null : legacy.CurrentUser.Profile.Id,
                    Username = legacy.CurrentUser.Username,
                    AccessToken = legacy.CurrentUser.AccessToken,
                    ClientToken = legacy.CurrentUser.ClientToken,
                    DisplayName = legacy.CurrentUser.DisplayName,
                    SoundOn = legacy.CurrentUser.SoundOn
                }
            });
        }

        /// <summary>
        /// Logs in and saves the user, unless the reply names an error (no copy of the game), which
        /// the caller shows. The saved user is updated in place, so its settings stay.
        /// </summary>
        public async Task<AuthResponse> LoginAsync(string username, string password)
        {
            var response = await Authentication.LoginAsync(username, password, Data.ClientToken);
            if (response.GetError() != null)
                return response;
            if (Data.CurrentUser == null)
                Data.CurrentUser = new UserData(username, response);
            else
            {
                Data.CurrentUser.Username = username;
                Data.CurrentUser.Update(response);
            }
            Save();
            return response;
        }

        /// <summary>
        /// Renews the saved user's access token. A refusal arrives as Authentication.HttpException.
        /// </summary>
        public async Task RefreshAsync()
        {
            Data.CurrentUser.Update(await Authentication.RefreshAsync(Data.CurrentUser));
            Save();
        }

        public void Save()
        {
            DataFile.Save(DataFileName, Data);
        }
    }
}
