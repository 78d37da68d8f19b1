/*
 * Declares an HTTP client wrapper. Each verb takes an endpoint, an api string and a
 * CancellationToken, and returns ApiResponse<TOut>. SetTokens takes an access and refresh token
 * pair, and every verb except Put also has a useToken flag that defaults to true.
 */
using Ralmefen.SafeId.Base.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Ralmefen.SafeId.Base.Interfaces
{
    public interface IRestService
    {
        void SetTokens(string accessToken, string refreshToken);
        Task<ApiResponse<TOut>> Delete<TOut>(string endpoint, string api, CancellationToken cancellationToken, bool useToken = true);
        /// <summary>
        /// Only Get constrains TOut to a reference type.
        /// </summary>
        Task<ApiResponse<TOut>> Get<TOut>(string endpoint, string api, CancellationToken cancellationToken, bool useToken = true) where TOut : class;
        Task<ApiResponse<TOut>> Post<TOut>(string endpoint, object data, string api, CancellationToken cancellationToken, bool useToken = true);
        /// <summary>
        /// SimplePost takes its body as a list of string key/value pairs rather than as an
        /// arbitrary object.
        /// </summary>
        Task<ApiResponse<TOut>> SimplePost<TOut>(string endpoint, List<KeyValuePair<string, string>> data, string api, CancellationToken cancellationToken, bool useToken = true);       
        /// <summary>
        /// Put has no useToken parameter, unlike the other verbs.
        /// </summary>
        Task<ApiResponse<TOut>> Put<TOut>(string endpoint, object data, string api, CancellationToken cancellationToken);
    }
}
