/*
 * Sends messages to a WhatsApp gateway over HTTP and creates, reads and refreshes the QR code of
 * its sender instances. Every public method goes through Call. Call builds the URL from the
 * Gateway:BaseUrl setting, serializes any body as JSON with web defaults and sends the request on
 * a client from the factory. A non-success status becomes an InvalidOperationException whose
 * message ends with the gateway's response text. The instance methods then read the successful
 * response body as a WhatsAppInstance.
 */
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Configuration;

namespace DraleTecCommonHelper
{
    public interface IMessageHelper
    {
        Task Send(string to, string text, string instanceId = null);
        Task<WhatsAppInstance> CreateInstance(string name);
        Task<WhatsAppInstance> GetInstance(string instanceId);
        Task<WhatsAppInstance> NewQr(string instanceId);
    }

    /// <summary>
    /// The shape read back from the gateway's instance responses. Property names match the JSON
    /// case-insensitively under the web serializer defaults.
    /// </summary>
    public class WhatsAppInstance
    {
        public string InstanceId { get; set; }
        public string Name { get; set; }
        public string State { get; set; }
        public string Qr { get; set; }
        public string Phone { get; set; }
    }

    /// <summary>Talks to the WhatsApp gateway at Gateway:BaseUrl (messages, sender instances and their QR codes); a refusal throws with the gateway's answer.</summary>
    public class MessageHelper(IHttpClientFactory factory, IConfiguration configuration) : IMessageHelper
    {
        public async Task Send(string to, string text, string instanceId = null)
        {
            // The response body is not read. A null instanceId is still sent, as a null instanceId
            // field, because the web defaults do not skip nulls.
            await Call(HttpMethod.Post, "messages", new { instanceId, to, text }, "The messaging gateway refused the message: ");
        }

        public async Task<WhatsAppInstance> CreateInstance(string name)
        {
            return await Instance(HttpMethod.Post, "instances", new { name });
        }

        public async Task<WhatsAppInstance> GetInstance(string instanceId)
        {
            // The id is percent-escaped so that a slash or space in it cannot change the path. A
            // null id becomes an empty segment, giving the path "instances/".
            return await Instance(HttpMethod.Get, "instances/" + Uri.EscapeDataString(instanceId ?? ""), null);
        }

        public async Task<WhatsAppInstance> NewQr(string instanceId)
        {
            return await Instance(HttpMethod.Post, $"instances/{Uri.EscapeDataString(instanceId ?? "")}/qr", null);
        }

        private async Task<WhatsAppInstance> Instance(HttpMethod method, string path, object body)
        {
            var response = await Call(method, path, body, "The messaging gateway refused the request: ");
            // Web defaults read camelCase names case-insensitively into the WhatsAppInstance
            // properties.
            return await response.Content.ReadFromJsonAsync<WhatsAppInstance>(JsonSerializerOptions.Web);
        }

        private async Task<HttpResponseMessage> Call(HttpMethod method, string path, object body, string refusal)
        {
            // Gateway:BaseUrl must be configured, otherwise TrimEnd fails on null. The trailing
            // slash is trimmed so that a base of "base/" and the path "messages" join as
            // "base/messages", not "base//messages".
            var request = new HttpRequestMessage(method, configuration["Gateway:BaseUrl"].TrimEnd('/') + "/" + path);
            // GET calls pass a null body and so send no content at all.
            if (body != null)
                request.Content = new StringContent(JsonSerializer.Serialize(body, JsonSerializerOptions.Web), Encoding.UTF8, "application/json");
            var response = await factory.CreateClient().SendAsync(request);
            // The refusal prefix passed in by the caller is followed by the raw response text, so
            // the exception message carries the gateway's own explanation.
            if (!response.IsSuccessStatusCode)
                throw new InvalidOperationException(refusal + await response.Content.ReadAsStringAsync());
            return response;
        }
    }
}
