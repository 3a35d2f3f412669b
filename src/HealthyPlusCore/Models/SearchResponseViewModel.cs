namespace HealthyPlusCore.Models
{
    /// <summary>
    /// One page of a search: the rows in Data and the count of every row the filter matches.
    /// </summary>
    public class SearchResponseViewModel
    {
        public object Data { get; set; }
        public int Total { get; set; }
    }

    public class BaseSearchModel
    {
        public int Page { get; set; } = 1;
        public int RecordPerPage { get; set; } = 20;
    }
}
