/*
 * Request and response shapes for patient screens, with no behaviour of their own. The three
 * search models inherit Page and RecordPerPage from BaseSearchModel, so a request that leaves them
 * out asks for page 1 with 20 rows. The view models are the rows a search returns, the entries of
 * a file list and a per-patient money summary.
 */
using HealthyPlusCore.Enums;

namespace HealthyPlusCore.Models.PatientSection
{
    public class InactivePatientSearchModel : BaseSearchModel
    {
        /// <summary>
        /// Both bounds are DateTime, not nullable, so a bound left out of the request stays
        /// DateTime.MinValue rather than null.
        /// </summary>
        public DateTime From { get; set; }
        public DateTime To { get; set; }
    }
    public class PatientFileViewModel
    {
        public int? PatientFileId { get; set; }
        public int PatientId { get; set; }
        public int? OperationRecordId { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string BackupPath { get; set; }
        /// <summary>
        /// Nullable, so a file row may carry no storage provider at all.
        /// </summary>
        public FileStorageProviderEnum? FileStorageProviderId { get; set; }
        public long FileSize { get; set; }
        public DateTime CreatedDate { get; set; }
    }
    public class PatientSearchModel : BaseSearchModel
    {
        public string FullName { get; set; }
        public string Mobile { get; set; }
        public int? CompanyId { get; set; }
    }
    public class PatientSummarySearchModel : BaseSearchModel
    {
        public string FullName { get; set; }
    }
    public class PatientSummaryViewModel
    {
        public int PatientId { get; set; }
        public string FullName { get; set; }
        public string PatientMobile { get; set; }
        public decimal PaidCash { get; set; }
        public decimal PaidVisa { get; set; }
        public decimal FinalCost { get; set; }
        public decimal FinalReturned { get; set; }
        public int NumberOfOperationRecords { get; set; }
        public int NumberOfSalesBill { get; set; }
        public decimal Money { get; set; }
    }
}
