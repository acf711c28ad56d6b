/*
 * Body for the refresh call, pairing the stored access and client tokens; the property names
 * become the JSON keys.
 */
namespace RenroLor.minecraft
{
    class RefreshRequest
    {
        public string accessToken { get; set; }
        public string clientToken { get; set; }

        public RefreshRequest() { }

        public RefreshRequest(string accessToken, string clientToken) {
            this.accessToken = accessToken;
            this.clientToken = clientToken;
        }
    }
}
