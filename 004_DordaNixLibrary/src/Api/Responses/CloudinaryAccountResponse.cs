/*
 * Holds a Cloudinary cloud name plus an API key and secret as strings.
 */
namespace DordaNix.Library.Api.Responses
{
    public class CloudinaryAccountResponse
    {
        public string CloudName { get; set; }
        public string APIKey { get; set; }
        public string APISecret { get; set; }
    }
}
