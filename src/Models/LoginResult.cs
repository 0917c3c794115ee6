/*
 * Holds the access token string under the lowercase name accessToken.
 */
namespace PelriRia.Models
{
    public class LoginResult
    {
        public string accessToken { get; set; }
    }
}
