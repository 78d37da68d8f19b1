using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Ralmefen.SafeId.Base.Helpers;
using Ralmefen.SafeId.Base.Database;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Models;

namespace Ralmefen.SafeId.Base.Services
{
    public class RestService : IRestService
    {
        private const int AccessTokenCacheDays = 30;
        private const int RequestTimeoutSeconds = 30;

        private readonly ICacheDataService _cacheDataService;
        private readonly ILoggerService _loggerService;
        private readonly HttpClient _httpClient;

        private string _accessToken;

        public RestService(ICacheDataService cacheDataService, ILoggerService loggerService)
        {
            _cacheDataService = cacheDataService;
            _loggerService = loggerService;
            _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(RequestTimeoutSeconds) };
        }

        public void SetTokens(string accessToken, string refreshToken)
        {
            _accessToken = accessToken;

            _cacheDataService.SaveKeyValue(DbConstants.CloudAccessToken, accessToken, string.IsNullOrEmpty(accessToken),
                DateTime.Now.AddDays(AccessTokenCacheDays).Ticks).FireAndForgetSafeAsync();
        }

        public Task<ApiResponse<TOut>> Delete<TOut>(string endpoint, string api, CancellationToken cancellationToken, bool useToken = true)
        {
            return SendAsync<TOut>(HttpMethod.Delete, endpoint, api, null, cancellationToken, useToken);
        }

        public Task<ApiResponse<TOut>> Get<TOut>(string endpoint, string api, CancellationToken cancellationToken, bool useToken = true) where TOut : class
        {
            return SendAsync<TOut>(HttpMethod.Get, endpoint, api, null, cancellationToken, useToken);
        }

        public Task<ApiResponse<TOut>> Post<TOut>(string endpoint, object data, string api, CancellationToken cancellationToken, bool useToken = true)
        {
            return SendAsync<TOut>(HttpMethod.Post, endpoint, api, GetJsonContent(data), cancellationToken, useToken);
        }

        public Task<ApiResponse<TOut>> SimplePost<TOut>(string endpoint, List<KeyValuePair<string, string>> data, string api, CancellationToken cancellationToken, bool useToken = true)
        {
            return SendAsync<TOut>(HttpMethod.Post, endpoint, api, new FormUrlEncodedContent(data), cancellationToken, useToken);
        }

        public Task<ApiResponse<TOut>> Put<TOut>(string endpoint, object data, string api, CancellationToken cancellationToken)
        {
            return SendAsync<TOut>(HttpMethod.Put, endpoint, api, GetJsonContent(data), cancellationToken, true);
        }

        private static HttpContent GetJsonContent(object data)
        {
            return new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
        }

        private async Task<string> GetAccessToken()
        {
            if (!string.IsNullOrEmpty(_accessToken))
            {
                return _accessToken;
            }

            return await _cacheDataService.GetAccessToken().ConfigureAwait(false);
        }

        private async Task<ApiResponse<TOut>> SendAsync<TOut>(HttpMethod method, string endpoint, string api, HttpContent content, CancellationToken cancellationToken, bool useToken)
        {
            var result = new ApiResponse<TOut>();

            try
            {
                using (var request = new HttpRequestMessage(method, endpoint + api))
                {
                    request.Content = content;

                    if (useToken)
                    {
                        var accessToken = await GetAccessToken().ConfigureAwait(false);
                        if (!string.IsNullOrEmpty(accessToken))
                        {
                            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                        }
                    }

                    using (var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false))
                    {
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            result.Code = Constants.Unauthorize;
                            result.ErrorMessage = response.ReasonPhrase;
                            return result;
                        }

                        if (response.StatusCode == HttpStatusCode.RequestTimeout)
                        {
                            result.Code = Constants.Timeout;
                            result.ErrorMessage = response.ReasonPhrase;
                            return result;
                        }

                        if (!response.IsSuccessStatusCode)
                        {
                            result.Code = Constants.UnknownError;
                            result.ErrorMessage = response.ReasonPhrase;
                            return result;
                        }

                        var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                        try
                        {
                            result.Data = JsonConvert.DeserializeObject<TOut>(json);
                        }
                        catch (JsonException ex)
                        {
                            _loggerService.Error("RestService " + api, ex);
                            result.Code = Constants.DeserializeError;
                            result.ErrorMessage = ex.Message;
                            return result;
                        }

                        result.Code = Constants.SuccessCode;
                        return result;
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
                _loggerService.Error("RestService " + api, ex);
                result.Code = Constants.Timeout;
                result.ErrorMessage = ex.Message;
                return result;
            }
            catch (Exception ex)
            {
                _loggerService.Error("RestService " + api, ex);
                result.Code = Constants.UnknownError;
                result.ErrorMessage = ex.Message;
                return result;
            }
        }
    }
}
