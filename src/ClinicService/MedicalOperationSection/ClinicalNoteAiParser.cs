using System.Net.Http.Json;
using System.Text.Json;
using HealthyPlusCore.Models;
using Microsoft.Extensions.Configuration;

namespace ClinicService.MedicalOperationSection;

public interface IClinicalNoteAiParser
{
    Task<ParseClinicalNoteResponse> Parse(string note);
}

/// <summary>
/// Sends a clinical note to the AI service (named client "ClinicalNoteAiParser") and reads the
/// record fields it finds; a refusal throws with the service's error.
/// </summary>
public class ClinicalNoteAiParser(IHttpClientFactory factory, IConfiguration configuration) : IClinicalNoteAiParser
{
    public async Task<ParseClinicalNoteResponse> Parse(string note)
    {
        var content = JsonContent.Create(new { note });
        await content.LoadIntoBufferAsync();
        var response = await factory.CreateClient("ClinicalNoteAiParser").PostAsync($"{configuration["ClinicalNoteAi:BaseUrl"]}/parse", content);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException((await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("error").GetString());
        return await response.Content.ReadFromJsonAsync<ParseClinicalNoteResponse>();
    }
}
