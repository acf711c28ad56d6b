/*
 * Stores the signed-in user and a client token for the launcher. UserData copies tokens and the
 * selected profile's id and name from an AuthResponse.
 */
using System;
using RenroLor.minecraft.DTOs;

namespace RenroLor.Models.Users
{
    public class UsersData
    {
        public Guid ClientToken { get; set; }
        public UserData CurrentUser { get; set; }

        public UsersData()
        {
            // Each new instance gets a fresh random GUID.
            this.ClientToken = Guid.NewGuid();
        }
    }
    public class UserData
    {
        public string Id { get; set; }
        public string Username { get; set; }
        public string AccessToken { get; set; }
        public string ClientToken { get; set; }
        public string DisplayName { get; set; }
        public bool SoundOn { get; set; }

        public UserData()
        {
            SoundOn = true;
        }

        public UserData(string username, AuthResponse response)
        {
            Username = username;
            AccessToken = response.AccessToken;
            ClientToken = response.ClientToken;
            Id = response.SelectedProfile.Id;
            DisplayName = response.SelectedProfile.Name;
            SoundOn = true;
        }

        public void Update(AuthResponse response)
        {
            // Refreshes the tokens and profile fields but leaves Username and SoundOn as they
            // were.
            ClientToken = response.ClientToken;
            AccessToken = response.AccessToken;
            Id = response.SelectedProfile.Id;
            DisplayName = response.SelectedProfile.Name;
        }
    }
    
}
