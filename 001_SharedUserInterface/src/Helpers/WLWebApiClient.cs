/*
 * Calls a JSON web API through one shared HttpClient and turns replies into ApiResponse values.
 * SetBaseUrl should run before any call, because BuildUrl prefixes every path with the stored
 * base. GetAsync puts its request data into a "requestData" header and turns a 401, a null
 * response and any exception into ApiResponse values with status codes. CreateAsync, UpdateAsync
 * and DeleteAsync send a JSON body through ExecuteAsync using POST, PUT or DELETE. They parse
 * whatever body comes back and let exceptions reach the caller.
 */
using System.Net.Http.Headers;
using System.Text;
using DordaNix.Library.Api;
using DordaNix.Library.Api.Responses;
using Newtonsoft.Json;

namespace SharedUserInterface.Helpers
{
    public class WLWebApiClient : IWLWebApiClient
    {
        /// <summary>
        /// One client serves every request, so settings such as the timeout apply to all calls.
        /// </summary>
        static readonly HttpClient httpClient = new HttpClient();
        const string CONTENT_TYPE = "application/json";
        private static string baseUrl = null!;

        public static void SetBaseUrl(string url)
        {
            baseUrl = url;

            // HttpClient allows Timeout to be set only before its first request; calling
            // SetBaseUrl after any request has been sent throws InvalidOperationException.
            httpClient.Timeout = TimeSpan.FromMinutes(10);
        }

        /// <summary>
        /// A leading slash is not doubled: with base "B", both "api/items" and "/api/items" become
        /// "B/api/items".
        /// </summary>
        public static string BuildUrl(string url)
        {
            if (url.StartsWith('/'))
            {
                return baseUrl + url;
            }

            return baseUrl + "/" + url;
        }

        public static Task<ApiResponse> GetAsync(string url, string? authToken = null)
        {
            // Forwards with no data, so no requestData header is sent.
            return GetAsync(url, null, authToken);
        }

        public static async Task<ApiResponse> GetAsync(string url, object? data, string? authToken = null)
        {
            ApiResponse apiResponse;
            try
            {
                url = BuildUrl(url);

                string? dataJson = null;
                if (data != null)
                {
                    dataJson = JsonConvert.SerializeObject(data);
                }
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                if (!string.IsNullOrWhiteSpace(authToken))
                {
                    // The token goes on this request only, so it does not carry over to other
                    // calls on the shared client.
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authToken);
                }

                Console.WriteLine("Invoking API: " + url);

                HttpResponseMessage response;
                // Both branches send the same request; the only difference is the extra header,
                // because the data travels in a header instead of a body.
                if (!string.IsNullOrWhiteSpace(dataJson))
                {
                    request.Headers.Add("requestData", new List<string> { dataJson });
                    response = await httpClient.SendAsync(request).ConfigureAwait(false);
                }
                else
                {
                    response = await httpClient.SendAsync(request).ConfigureAwait(false);
                }

                if (response != null)
                {
                    // A 401 is answered without reading the body: the result has message
                    // "Unauthorized" and an Errors entry keyed "Unauthorized" with an empty list.
                    if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        apiResponse = new ApiResponse { StatusCode = (int)(response.StatusCode), Message = "Unauthorized" };
                        apiResponse.Errors.Add($"{System.Net.HttpStatusCode.Unauthorized}", new List<string>());
                    }
                    else
                    {
                        // Every other status, error codes included, is parsed from the body as an
                        // ApiResponse; a body that is not valid JSON throws and is turned into a
                        // 500 below.
                        apiResponse = JsonConvert.DeserializeObject<ApiResponse>(await response.Content.ReadAsStringAsync().ConfigureAwait(false))!;
                        Console.WriteLine("Response Json successfully deserialized");
                    }
                }
                else
                {
                    // 400 is the status reported when no response object was returned.
                    apiResponse = new ApiResponse { StatusCode = 400, Message = "Null Response from server" };
                    Console.WriteLine("Null Response from server");
                }
            }
            catch (Exception e)
            {
                // Any failure in this method, including a timeout or a bad URL, becomes a 500
                // whose message carries the exception text, so GetAsync does not throw.
                apiResponse = new ApiResponse { StatusCode = 500, Message = "Exception: " + e.Message };
            }

            return apiResponse;
        }

        public static Task<ApiResponse> CreateAsync(string url, object? data, string? authToken = null)
        {
            return ExecuteAsync(HttpMethod.Post, url, data, authToken);
        }

        public static Task<ApiResponse> UpdateAsync(string url, object? data, string? authToken = null)
        {
            return ExecuteAsync(HttpMethod.Put, url, data, authToken);
        }

        public static Task<ApiResponse> DeleteAsync(string url, object? data, string? authToken = null)
        {
            return ExecuteAsync(HttpMethod.Delete, url, data, authToken);
        }

        private static async Task<ApiResponse> ExecuteAsync(HttpMethod method, string url, object? data, string? authToken = null)
        {
            url = BuildUrl(url);

            string? dataJson = null!;
            // With no data the content stays null, so the request is sent without a body.
            StringContent content = null!;
            if (data != null)
            {
                dataJson = JsonConvert.SerializeObject(data);
                content = new StringContent(dataJson, Encoding.UTF8, CONTENT_TYPE);
            }
            var request = new HttpRequestMessage(method, url) { Content = content };
            if (!string.IsNullOrWhiteSpace(authToken))
            {
                // As in GetAsync, the token goes on this request only.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authToken);
            }

            HttpResponseMessage response = null!;
            // The three public wrappers pass only POST, PUT or DELETE, so the else branch is
            // reached only if another method is passed in.
            if (method == HttpMethod.Post || method == HttpMethod.Put || method == HttpMethod.Delete)
            {
                response = await httpClient.SendAsync(request).ConfigureAwait(false);
            }
            else
            {
                throw new Exception($"Invalid Http method: {method}");
            }

            // There is no status check here: a 401 or 500 body is parsed the same way as a
            // success, and the full body is written to the console.
            string json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            Console.WriteLine("Response Json: " + json);

            // There is no try/catch in this method, so network or parse failures propagate to the
            // caller, unlike in GetAsync.
            return JsonConvert.DeserializeObject<ApiResponse>(json)!;
        }
    }
}
