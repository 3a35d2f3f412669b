using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Configuration;

namespace DraleTecCommonHelper
{
    public interface IMessageHelper
    {
        Task Send(string to, string text);
    }

    /// <summary>Sends a WhatsApp message through the gateway at Gateway:BaseUrl; a refusal throws with the gateway's answer.</summary>
    public class MessageHelper(IHttpClientFactory factory, IConfiguration configuration) : IMessageHelper
    {
        public async Task Send(string to, string text)
        {
            var response = await factory.CreateClient().PostAsync(configuration["Gateway:BaseUrl"].TrimEnd('/') + "/messages",
                new StringContent(JsonSerializer.Serialize(new { to, text }), Encoding.UTF8, "application/json"));
            if (!response.IsSuccessStatusCode)
                throw new InvalidOperationException("The messaging gateway refused the message: " + await response.Content.ReadAsStringAsync());
        }
    }
}
