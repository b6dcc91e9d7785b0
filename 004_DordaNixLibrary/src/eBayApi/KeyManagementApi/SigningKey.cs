using Newtonsoft.Json;

namespace DordaNix.Library.eBayApi.KeyManagementApi
{
    /// <summary>
    /// A signing key of the eBay Key Management API (digital signatures for REST calls).
    /// </summary>
    public partial class SigningKey
    {
        [JsonProperty("signingKeyId")] public string SigningKeyId { get; set; }
        [JsonProperty("signingKeyCipher")] public string SigningKeyCipher { get; set; }
        [JsonProperty("publicKey")] public string PublicKey { get; set; }
        [JsonProperty("privateKey")] public string PrivateKey { get; set; }
        [JsonProperty("jwe")] public string Jwe { get; set; }
        [JsonProperty("creationTime")] public long CreationTime { get; set; }
        [JsonProperty("expirationTime")] public long ExpirationTime { get; set; }
    }
}
