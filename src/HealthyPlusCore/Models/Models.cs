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
    public class ParseClinicalNoteRequest { }
    public class SuggestSearchModel { }
}
