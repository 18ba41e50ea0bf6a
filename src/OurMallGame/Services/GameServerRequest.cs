using System;
using System.Net.Http;
using System.Threading;
using EvdaFen.Threading;

namespace OurMallGame.Services
{
    /// <summary>
    /// Requests to the game's own servers (contests, cloud backup, server time), the addresses
    /// pointed at this machine by the server-address setting. A request runs on a pool thread and
    /// its answer comes back on the main thread.
    /// </summary>
    public static class GameServerRequest
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

        /// <summary>
        /// Sends a GET (no body) or a POST (with body) and answers whether it succeeded and the
        /// body of the answer.
        /// </summary>
        public static bool SendSync(string url, byte[] body, out byte[] answer)
        {
            answer = null;
            try
            {
                string address = ServerAddress.Resolve(url);
                HttpResponseMessage response = body == null
                    ? Client.GetAsync(address).Result
                    : Client.PostAsync(address, new ByteArrayContent(body)).Result;
                answer = response.Content.ReadAsByteArrayAsync().Result;
                return response.IsSuccessStatusCode;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("GameServerRequest " + url + ": " + e.Message);
                return false;
            }
        }

        public static void Send(string url, byte[] body, Action<bool, byte[]> callback)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                byte[] answer;
                bool success = SendSync(url, body, out answer);
                if (UIThreadDispatcher.Instance != null)
                    UIThreadDispatcher.Instance.EnqueueOnMainThread(() => callback(success, answer));
                else
                    callback(success, answer);
            });
        }
    }
}
