/*
 * Talks to the auth server, whose base address comes from the AuthServer app setting with a fixed
 * default. Login and refresh each serialize a request object to JSON, post it through
 * postJsonAsync to the "authenticate" or "refresh" path, and deserialize the reply body into
 * AuthResponse. A reply with a status other than 200 becomes an HttpException carrying the status
 * and body. Any other failure while sending or reading becomes an HttpException marked as a
 * network error.
 */
using Newtonsoft.Json;
using RenroLor.minecraft.DTOs;
using RenroLor.Models.Users;
using System;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace RenroLor.minecraft
{
    class Authentication
    {
        /// <summary>
        /// Read once, when the class is first used; the address must end with a slash because paths
        /// are appended to it directly.
        /// </summary>
        private static readonly String AUTH_SERVER = ConfigurationManager.AppSettings["AuthServer"] ?? "https://authserver.mojang.com/";

        /*
         * Refreshes the user's access key
         */
        public static async Task<AuthResponse> RefreshAsync(UserData user) {
            // Create data for auth server
            String data = JsonConvert.SerializeObject(new RefreshRequest(user.AccessToken, user.ClientToken));

            // Send data to auth server (All the Http Stuff)
            String response = await postJsonAsync(AUTH_SERVER + "refresh", data);

            return JsonConvert.DeserializeObject<AuthResponse>(response);
        }

        /*
         * Attempts to log the user in given the credentials
         */
        public static async Task<AuthResponse> LoginAsync(String username, String password, Guid clientToken)
        {
            // Create data for auth server
            String data = JsonConvert.SerializeObject(
                new AuthRequest(
                    new Agent("Minecraft", "1"),
                    username,
                    password,
                    clientToken.ToMCFormat()
                )
            );

            // Send Data to auth server - All the Http stuff
            String response = await postJsonAsync(AUTH_SERVER + "authenticate", data);

            return JsonConvert.DeserializeObject<AuthResponse>(response);
        }


        [Serializable]
        public class HttpException : Exception
        {
            public Boolean IsNetworkError { get; set; }
            public HttpStatusCode StatusCode { get; set; }
            public String Response { get; set; }
        }

        /*
         * Send Json Data to Auth Server
         */
        private async static Task<String> postJsonAsync(String url, String data)
        {
            try
            {
                HttpClient client = new HttpClient();
                HttpResponseMessage response = await client.PostAsync(new Uri(url), new StringContent(data) { 
                    Headers = { 
                        ContentType = new MediaTypeHeaderValue("application/json")
                    }
                });

                // Only 200 counts as success; any other status, including other 2xx codes, throws
                // with its body attached.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new HttpException { 
                        IsNetworkError = false,
                        StatusCode = response.StatusCode,
                        Response = await response.Content.ReadAsStringAsync()
                    };
                }

                return await response.Content.ReadAsStringAsync();
            }
            catch(HttpException)
            {
                // Rethrows the status error unchanged, so the broad catch below does not relabel
                // it as a network error.
                throw;
            }
            catch
            {
                // Any other exception, such as a failed connection or a malformed URI, is replaced
                // by one flagged as a network error.
                throw new HttpException { IsNetworkError = true };
            }
        }
    }
}
