namespace HealthyPlusCore.Models
{
    public class ParseClinicalNoteRequest { }
    public class SuggestSearchModel { }
}
