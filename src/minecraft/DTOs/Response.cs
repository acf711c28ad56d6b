/*
 * Reply shapes from the auth server. Response carries the error fields a failed call may fill, and
 * AuthResponse adds tokens and profiles.
 */
using System;

namespace RenroLor.minecraft.DTOs
{
    public class AuthResponse : Response
    {
        public String AccessToken { get; set; }

        public String ClientToken { get; set; }

        public MinecraftProfile[] AvailableProfiles { get; set; }

        public MinecraftProfile SelectedProfile { get; set; }

        public String GetError()
        {
            // An empty profile array, as opposed to a missing one, is read as an account with no
            // game license; a null array gives no error.
            if (AvailableProfiles != null && AvailableProfiles.Length == 0) 
            {
                return "No Minecraft License";
            }
            return null;    
        }

        public String GetErrorMessage()
        {
            if (AvailableProfiles != null && AvailableProfiles.Length == 0)
            {
                return "This Mojang account has no purchased copies of Minecraft attached.";
            }
            return null;
        }

        public override string ToString()
        {
            // Lists only the profile names; the selected profile prints through the default object
            // ToString, since MinecraftProfile does not override it.
            return "AuthResponse{" + "accessToken='" + AccessToken + '\'' + ", clientToken='" + ClientToken + '\'' + ", availableProfiles=" + (AvailableProfiles == null ? "null" : "[" + String.Join(", ", Array.ConvertAll(AvailableProfiles, p => p.Name)) + "]") + ", selectedProfile=" + SelectedProfile + "}";
        }
    }

    public class Response
    {
        public String error { get; set; }

        public String errorMessage { get; set; }

        public String cause { get; set; }

        public override string ToString()
        {
            return "Response{" + "error='" + error + '\'' + ", errorMessage='" + errorMessage + '\'' + ", cause='" + cause + '\'' + "}";
        }
    }
}
