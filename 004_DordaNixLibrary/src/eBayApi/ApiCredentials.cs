using Microsoft.Extensions.Configuration;

namespace DordaNix.Library.eBayApi
{
    /// <summary>
    /// Holds the eBay production and sandbox credential values read from configuration. FromConfig
    /// caches one instance in a static field.
    /// </summary>
    public sealed class ApiCredentials
    {
        private static ApiCredentials _instance;

        /// <summary>
        /// Gets or sets the eBay production application identifier.
        /// </summary>
        /// <value>
        /// The eBay production application identifier.
        /// </value>
        public string eBayProdAppId { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the eBay production development identifier.
        /// </summary>
        /// <value>
        /// The eBay production development identifier.
        /// </value>
        public string eBayProdDevId { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the eBay production cert identifier.
        /// </summary>
        /// <value>
        /// The eBay production cert identifier.
        /// </value>
        public string eBayProdCertId { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the eBay production ru name.
        /// </summary>
        /// <value>
        /// The eBay production ru name.
        /// </value>
        public string eBayProdRuName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the eBay sbox application identifier.
        /// </summary>
        /// <value>
        /// The eBay sbox application identifier.
        /// </value>
        public string eBaySboxAppId { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the eBay sbox development identifier.
        /// </summary>
        /// <value>
        /// The eBay sbox development identifier.
        /// </value>
        public string eBaySboxDevId { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the eBay sbox cert identifier.
        /// </summary>
        /// <value>
        /// The eBay sbox cert identifier.
        /// </value>
        public string eBaySboxCertId { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the eBay sbox ru name.
        /// </summary>
        /// <value>
        /// The eBay sbox ru name.
        /// </value>
        public string eBaySboxRuName { get; set; } = string.Empty;
        
        /// <summary>
        /// GetValue returns null for a missing key, which replaces the string.Empty default of that
        /// property.
        /// </summary>
        private ApiCredentials(IConfiguration configuration)
        {
            eBayProdAppId = configuration.GetValue<string>("eBayProdAppId");
            eBayProdDevId = configuration.GetValue<string>("eBayProdDevId");
            eBayProdCertId = configuration.GetValue<string>("eBayProdCertId");
            eBayProdRuName = configuration.GetValue<string>("eBayProdRuName");

            eBaySboxAppId = configuration.GetValue<string>("eBaySboxAppId");
            eBaySboxDevId = configuration.GetValue<string>("eBaySboxDevId");
            eBaySboxCertId = configuration.GetValue<string>("eBaySboxCertId");
            eBaySboxRuName = configuration.GetValue<string>("eBaySboxRuName");
        }

        /// <summary>
        /// The public constructor also sets the cached instance, so a later FromConfig returns this
        /// object with empty strings instead of reading configuration.
        /// </summary>
        public ApiCredentials()
        {
            _instance = this;
        }

        /// <summary>
        /// Configuration is read only while no instance is cached. After that, the argument is
        /// ignored and the cached object is returned.
        /// </summary>
        public static ApiCredentials FromConfig(IConfiguration configuration)
        {
            if (_instance == null)
            {
                _instance = new ApiCredentials(configuration);
            }

            return _instance;
        }
    }
}
