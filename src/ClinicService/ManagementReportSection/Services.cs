/*
 * Declares a management report service interface and an implementation with no members.
 */
namespace ClinicService.ManagementReportSection
{
    public interface IManagementReportService { }
    public class ManagementReportService : IManagementReportService { }
}
