/*
 * Exposes staff operations as HTTP actions: search, ledger, month summary, attendance import, pay
 * periods and installment plans. Each action awaits exactly one call on the staff service held in
 * ser. It passes the request values unchanged, plus the ClinicId and ClinicUserId supplied by the
 * base controller. It then maps the result the same way: null becomes 400 Bad Request, and
 * anything else is returned as 200 OK with that object as the body.
 */
using ClinicModel.StaffSection;
using ClinicServer.Middlewares;
using ClinicService.StaffSection;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCore.Models;
using HealthyPlusModel.StaffSection;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.StaffSection
{
    /// <summary>
    /// The generic base binds Staff, StaffViewModel and IStaffService together. The ser field
    /// assigned below is not declared in this class, so it comes from that base, along with
    /// ClinicId and ClinicUserId.
    /// </summary>
    public class StaffController : ApiBaseBusinessController<Staff, StaffViewModel, IStaffService>
    {
        /// <summary>
        /// The injected service is stored in the inherited ser field, which every action in this
        /// class reads.
        /// </summary>
        public StaffController(IStaffService service)
        {
            this.ser = service;
        }


        [HttpPost]
        [Authorization(PermissionTypeEnum.Select)]
        public async Task<IActionResult> Search(StaffSearchModel model)
        {
            // Null is the only failure this action checks for, so a non-null but empty search
            // result still answers 200.
            SearchResponseViewModel res = await ser.Search(model, ClinicId, ClinicUserId);
            if (res == null)
            {
                return BadRequest();
            }
            return Ok(res);
        }


        [HttpGet]
        public async Task<IActionResult> SearchByTerm(string term,string includeIds)
        {
            // Both term and includeIds are forwarded as raw strings, so any splitting or parsing
            // of includeIds happens in the service.
            var data = await ser.SearchByTerm(term,includeIds, ClinicId, ClinicUserId);
            if (data == null)
            {
                return BadRequest();
            }
            return Ok(data);
        }



        [HttpGet]
        [Authorization(PermissionTypeEnum.Select)]
        public async Task<IActionResult> GetLedger(int staffId, int? year, int? month)
        {
            // Year and month are nullable, so when the query string omits them the service
            // receives null for each.
            var data = await ser.GetLedger(staffId, year, month, ClinicId, ClinicUserId);
            if (data == null)
            {
                return BadRequest();
            }
            return Ok(data);
        }


        [HttpPost]
        [Authorization(PermissionTypeEnum.Insert)]
        public async Task<IActionResult> AddLedgerEntry(StaffAddLedgerEntryModel model)
        {
            var data = await ser.AddLedgerEntry(model, ClinicId, ClinicUserId);
            if (data == null)
            {
                return BadRequest();
            }
            return Ok(data);
        }


        [HttpGet]
        [Authorization(PermissionTypeEnum.Select)]
        public async Task<IActionResult> GetMonthSummary(int staffId, int year, int month)
        {
            // Unlike GetLedger, year and month here are plain ints, so a value missing from the
            // query string binds to 0 and reaches the service as 0 rather than null.
            var data = await ser.GetMonthSummary(staffId, year, month, ClinicId, ClinicUserId);
            if (data == null)
            {
                return BadRequest();
            }
            return Ok(data);
        }


        [HttpPost]
        [Authorization(PermissionTypeEnum.Insert)]
        public async Task<IActionResult> ImportAttendance(StaffAttendanceImportModel model)
        {
            // Importing attendance is gated by the Insert permission, the same as adding ledger
            // entries.
            var data = await ser.ImportAttendance(model, ClinicId, ClinicUserId);
            if (data == null)
            {
                return BadRequest();
            }
            return Ok(data);
        }



        [HttpPost]
        [Authorization(PermissionTypeEnum.Insert)]
        public async Task<IActionResult> OpenPayPeriod(StaffOpenPayPeriodModel model)
        {
            // Opening a pay period requires Insert, while closing one below requires Update. The
            // two steps can therefore be granted to different users.
            var data = await ser.OpenPayPeriod(model, ClinicId, ClinicUserId);
            if (data == null)
            {
                return BadRequest();
            }
            return Ok(data);
        }


        [HttpGet]
        [Authorization(PermissionTypeEnum.Select)]
        public async Task<IActionResult> GetPayPeriods(int? year, int? clinicBranchId)
        {
            // Both filters are optional, so an absent year or branch reaches the service as null.
            var data = await ser.GetPayPeriods(year, clinicBranchId, ClinicId, ClinicUserId);
            if (data == null)
            {
                return BadRequest();
            }
            return Ok(data);
        }


        [HttpPost]
        [Authorization(PermissionTypeEnum.Update)]
        public async Task<IActionResult> ClosePayPeriod(StaffClosePayPeriodModel model)
        {
            var data = await ser.ClosePayPeriod(model, ClinicId, ClinicUserId);
            if (data == null)
            {
                return BadRequest();
            }
            return Ok(data);
        }



        [HttpGet]
        [Route("{staffPayPeriodId}")]
        [Authorization(PermissionTypeEnum.Select)]
        public async Task<IActionResult> GetPayPeriodSummaries(int staffPayPeriodId)
        {
            var data = await ser.GetPayPeriodSummaries(staffPayPeriodId, ClinicId, ClinicUserId);
            if (data == null)
            {
                return BadRequest();
            }
            return Ok(data);
        }


        [HttpPost]
        [Authorization(PermissionTypeEnum.Insert)]
        public async Task<IActionResult> CreateInstallmentPlan(StaffCreateInstallmentPlanModel model)
        {
            // Creating an installment plan requires Insert, and the plans are read back per staff
            // member through GetInstallmentPlans.
            var data = await ser.CreateInstallmentPlan(model, ClinicId, ClinicUserId);
            if (data == null)
            {
                return BadRequest();
            }
            return Ok(data);
        }


        [HttpGet]
        [Authorization(PermissionTypeEnum.Select)]
        public async Task<IActionResult> GetInstallmentPlans(int staffId)
        {
            // The staffId is a required int, so an omitted value binds to 0 and is passed on as 0.
            var data = await ser.GetInstallmentPlans(staffId, ClinicId, ClinicUserId);
            if (data == null)
            {
                return BadRequest();
            }
            return Ok(data);
        }
    }
}
