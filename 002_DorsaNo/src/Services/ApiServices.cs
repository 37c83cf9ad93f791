/*
 * Sends JSON POST requests to a web API whose base address comes from the DORSANO_API_URL
 * environment variable or a fallback host. LoginAsync and AuthenticateAsync each pack their
 * arguments with the api key into a request object and pass it to the object overload of
 * PostAsync. That overload serializes it with Json.NET and hands the content to the HttpContent
 * overload. The HttpContent overload builds the URL, sends the request, and returns the response
 * body deserialized into T only for a 200 OK.
 */
using System;
using DorsaNo.Models;
using System.Threading.Tasks;
using FenbeZa.ServiceModels;
using FenbeZa.ServiceModels.Auth;
using Newtonsoft.Json;
using System.Net;
using System.Net.Http;
using System.IO;
using FenbeZa.ServiceModels.Media;
using FenbeZa.ServiceModels.Company;

namespace DorsaNo.Services
{
    public class ApiServices
    {
        private readonly string _apiKey = "YOUR_API_KEY";
        
        /// <summary>
        /// Static and readonly, so the environment variable is read once and later changes to it
        /// are not seen.
        /// </summary>
        public static readonly string BaseUrl = Environment.GetEnvironmentVariable("DORSANO_API_URL") ?? "https://api.sample-host.example";


        public ApiServices()
        {
        }

        public async Task<LoginResponse> LoginAsync(Guid appInstanceId, string email, string password)
        {
            var request = new LoginDetails(appInstanceId, email, password, _apiKey);

            var result = await PostAsync<LoginResponse>("login", request);

            return result;
        }

        public async Task<LoginResponse> AuthenticateAsync(Guid appInstanceId, Guid userId)
        {
            var request = new AuthDetails(_apiKey, userId, appInstanceId);

            var result = await PostAsync<LoginResponse>("authenticate", request);

            return result;
        }

        public async Task<T> PostAsync<T>(string route, object obj)
        {
            var jsonString = JsonConvert.SerializeObject(obj);
            // Built with only a string, so the body goes out as UTF-8 text/plain.
            StringContent stringContent = new StringContent(jsonString);

            var result = await PostAsync<T>(route, stringContent);

            return result;
        }

        public async Task<T> PostAsync<T>(string route, HttpContent httpContent)
        {
            // Path.Combine adds a separator only if BaseUrl lacks one; on a '/' platform the route
            // "login" gives BaseUrl + "/API/login/".
            string url = Path.Combine(BaseUrl, $"API/{route}/");
            var httpMessageRequest = new HttpRequestMessage(HttpMethod.Post, new Uri(url));

            httpMessageRequest.Content = httpContent;

            var httpClient = new HttpClient();

            var responseMessage = await httpClient.SendAsync(httpMessageRequest);
            // Only exactly 200 counts as success; a 201 or 204 falls into the else branch.
            if (responseMessage.StatusCode == HttpStatusCode.OK)
            {
                var responseString = await responseMessage.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<T>(responseString);
            }
            else
            {
                // The response body and status code are not carried in the thrown exception.
                throw new Exception();
            }
        }
    }
}
