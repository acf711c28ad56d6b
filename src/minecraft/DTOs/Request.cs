/*
 * Request bodies for the auth server. The lowercase property names become the JSON keys that
 * Json.NET writes by default. AuthRequest pairs the credentials and client token with an agent
 * carrying a name and version.
 */
namespace RenroLor.minecraft.DTOs
{
    public class Agent
    {
        public string name { get; set; }
        public string version { get; set; }

        public Agent(string name, string version)
        {
            this.name = name;
            this.version = version;
        }
    }

    public class AuthRequest
    {
        public Agent agent { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string clientToken { get; set; }

        public AuthRequest() { }

        public AuthRequest(Agent agent, string username, string password, string clientToken) {
            this.agent = agent;
            this.username = username;
            this.password = password;
            this.clientToken = clientToken;
        }
    }
}
