/*
 * Keeps app-wide settings and services behind static members that read from a single instance,
 * which the constructor records. Until an instance has been constructed, the instance-backed
 * statics such as IsDesktop and WLSharedApiService throw NullReferenceException. The class also
 * holds a one-shot keyed store. AddStateAsync puts or overwrites a value under the enum's name,
 * GetStateAsync returns the value and removes it, and HasKeyAsync checks for a key without
 * consuming it. All three go through one semaphore, so only one runs at a time.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using DordaNix.Library.Api;
using DordaNix.Library.DataAccess;

namespace SharedUserInterface.Helpers
{
    public class SharedAppState
    {
        private readonly bool _isDesktop;
        private readonly IWLSharedApiServices _wlSharedApiService;

        /// <summary>
        /// Set by each construction, so the most recently constructed instance is the one every
        /// static accessor reads.
        /// </summary>
        private static SharedAppState _instance = null!;
        private IApiHelperForFrontEnd _apiHelperForFrontEnd;
        public static string WLVersionInUse { get; set; } = string.Empty;
        public static bool IsDatabaseOnLocalComputer = false;

        public static bool IsDesktop
        {
            get
            {
                return _instance._isDesktop;
            }
        }

        public static IWLSharedApiServices WLSharedApiService
        {
            get
            {
                return _instance._wlSharedApiService;
            }
        }

        public static IApiHelperForFrontEnd ApiHelperForFrontEnd { get => _instance._apiHelperForFrontEnd; set { _instance._apiHelperForFrontEnd = value; } }

        public static string CustomerId { get; set; } = string.Empty;
        public static string EmployeeCustomerId { get; set; } = string.Empty;
        public static bool VersionChanged { get; set; }

        public static IDbManager Db { get; private set; } = null!;

        public static ILogger Logger { get; private set; } = null!;

        /// <summary>
        /// Keys are the enum member names produced by ToString.
        /// </summary>
        private readonly Dictionary<string, object> State = [];
        /// <summary>
        /// An initial and maximum count of 1 lets only one caller touch State at a time, including
        /// async callers that Dictionary alone would not protect.
        /// </summary>
        private readonly SemaphoreSlim _stateSemaphore = new(1, 1);

        public static async Task AddStateAsync(AppStateKeyEnum appStateKey, object value)
        {
            await _instance._stateSemaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                var key = appStateKey.ToString();
                // Adding to an existing key overwrites it, so the last value stored wins.
                if (_instance.State.ContainsKey(key))
                {
                    _instance.State[key] = value;
                }
                else
                {
                    _instance.State.Add(key, value);
                }
            }
            finally
            {
                _instance._stateSemaphore.Release();
            }
        }

        public static async Task<object> GetStateAsync(AppStateKeyEnum appStateKey)
        {
            await _instance._stateSemaphore.WaitAsync().ConfigureAwait(false);
            object value = null!;
            try
            {
                var key = appStateKey.ToString();
                if (_instance.State.ContainsKey(key))
                {
                    // Reads are consuming: after AddStateAsync(K, x), the first GetStateAsync(K)
                    // returns x and a second returns null.
                    value = _instance.State[key];
                    _instance.State.Remove(key);
                }
            }
            finally
            {
                _instance._stateSemaphore?.Release();
            }
            return value;
        }

        public static async Task<bool> HasKeyAsync(AppStateKeyEnum appStateKey)
        {
            await _instance._stateSemaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                var key = appStateKey.ToString();
                // Unlike GetStateAsync, this leaves the value in place.
                return _instance.State.ContainsKey(key);
            }
            finally
            {
                _instance._stateSemaphore.Release();
            }
        }

        public static void SetLogger(ILogger logger)
        {
            Logger = logger;
        }

        public SharedAppState(IConfiguration configuration, IApiHelperForFrontEnd apiHelperForFrontEnd,
            IWLSharedApiServices wlSharedApiService = null, IDbManager db = null)
        {
            // Db is static and is replaced by every construction, becoming null when the db
            // argument is omitted.
            Db = db;
            _apiHelperForFrontEnd = apiHelperForFrontEnd;
            _wlSharedApiService = wlSharedApiService;
            // A missing IsDesktop setting reads as null, which counts as false; only a true value
            // turns on desktop mode.
            var isDesktop = configuration.GetValue<bool?>("IsDesktop");
            _isDesktop = isDesktop == true;

            // Published last, so the static accessors see an instance whose fields are already
            // set.
            _instance = this;
        }
    }
}
