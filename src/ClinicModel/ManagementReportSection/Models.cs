/*
 * Extends SearchResponseViewModel with an untyped Meta slot, and reports the outcome of a WhatsApp
 * send together with a sent count.
 */
using HealthyPlusCore.Models;

namespace ClinicModel.ManagementReportSection
{
    public class ReportResponseViewModel : SearchResponseViewModel
    {
        public object Meta { get; set; }
    }
    public class WhatsAppSendResultViewModel
    {
        public bool Success { get; set; }
        public int SentCount { get; set; }
        public string Message { get; set; }
    }
}
