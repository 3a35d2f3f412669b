/*
 * General request and response wrappers: result data with an optional detail, clinical note
 * parsing and suggestion search.
 */
namespace HealthyPlusCore.Models
{
    public class HTTPResultData<T>(T data)
    {
        public T Data { get; set; } = data;
    }
    public class HTTPResultData<T, TDetail>(T data, TDetail detail)
    {
        public T Data { get; set; } = data;
        public TDetail Detail { get; set; } = detail;
    }
    public class ParseClinicalNoteRequest
    {
        public string Note { get; set; }
    }
    /// <summary>
    /// Returns the note split into the same four text fields as a medical operation.
    /// </summary>
    public class ParseClinicalNoteResponse
    {
        public string Complaint { get; set; }
        public string Diagnosis { get; set; }
        public string Treatment { get; set; }
        public string Note { get; set; }
    }
    public class SuggestSearchModel
    {
        public string Field { get; set; }
        public string Term { get; set; }
    }
}
