/*
 * Declares an empty helper interface and an implementation with no members.
 */
namespace ClinicService.DrugSection.Helper
{
    public interface IDrugHelper { }
    public class DrugHelper : IDrugHelper { }
}
