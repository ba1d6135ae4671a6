using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Panda.Common;
using Panda.Monitor.ApplicationCore;

namespace Panda.Monitor.Infrastructure
{
    /// <summary>
    /// 海康ISC平台（artemis网关）客户端：HMAC-SHA256签名的POST调用
    /// </summary>
    public static class IscClient
    {
        public static readonly HttpClient Http = new HttpClient();
        private static readonly JsonSerializerOptions Web = new JsonSerializerOptions(JsonSerializerDefaults.Web);

        public static ISCHostParam FromSettings() => new ISCHostParam { Host = ConfigHelper.Get("IscHost"), AppKey = ConfigHelper.Get("IscAppKey"), AppSecret = ConfigHelper.Get("IscAppSecret") };

        public static async Task<JsonElement> Post(ISCHostParam h, string api, object body)
        {
            var path = "/artemis" + api;
            var req = new HttpRequestMessage(HttpMethod.Post, $"http://{h.Host}{path}") { Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json") };
            var text = $"POST\n*/*\n{req.Content.Headers.ContentType}\nx-ca-key:{h.AppKey}\n{path}";
            req.Headers.Add("Accept", "*/*");
            req.Headers.Add("X-Ca-Key", h.AppKey);
            req.Headers.Add("X-Ca-Signature-Headers", "x-ca-key");
            req.Headers.Add("X-Ca-Signature", Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(h.AppSecret), Encoding.UTF8.GetBytes(text))));
            var res = await Http.SendAsync(req);
            res.EnsureSuccessStatusCode();
            var json = await res.Content.ReadFromJsonAsync<JsonElement>();
            if (json.GetProperty("code").GetString() != "0") throw new Exception(json.GetProperty("msg").GetString());
            return json.GetProperty("data");
        }

        public static async Task<List<T>> List<T>(ISCHostParam h, string api, string field = "list", object body = null) =>
            (await Post(h, api, body ?? new { pageNo = 1, pageSize = 1000 })).GetProperty(field).Deserialize<List<T>>(Web);
    }
}
