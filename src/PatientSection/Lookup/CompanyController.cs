/*
 * Serves companies over HTTP. The list and by-id actions are overridden to carry their own
 * permission sets, and an extra endpoint returns company statistics from a separate helper. The
 * list action scopes its query by clinic and user, and the statistics action scopes by clinic
 * only.
 */
using ClinicModel.PatientSection.Lookup;
using ClinicServer.Middlewares;
using ClinicService.PatientSection.Lookup;
using HealthyPlusCore.Enums.Table;
using HealthyPlusModel.PatientSection.Lookup;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.PatientSection.Lookup
{
    public class CompanyController : ApiBaseBusinessController<Company, CompanyViewModel, ICompanyService>
    {
        /// <summary>
        /// Helper used only by CompaniesStatistics; the remaining actions go through ser.
        /// </summary>
        private readonly ICompaniesStatisticsHelper companiesStatisticsHelper;

        public CompanyController(ICompanyService service, ICompaniesStatisticsHelper companiesStatisticsHelper)
        {
            ser = service;
            this.companiesStatisticsHelper = companiesStatisticsHelper;
        }

        [HttpGet]
        [ActionName("getall")]
        [Authorization(PermissionTypeEnum.List, PermissionTypeEnum.View)]
        public override async Task<IActionResult> GetAll()
        {
            var list = await ser.GetAll(ClinicId, ClinicUserId);
            if (list == null)
            {
                return BadRequest();
            }
            return Ok(list);
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.View, PermissionTypeEnum.Statistics, PermissionTypeEnum.List)]
        public async Task<IActionResult> CompaniesStatistics(CompanySummarySearchModel model)
        {
            // Only ClinicId is passed, so these statistics are not narrowed by the calling user.
            var searchResult = await companiesStatisticsHelper.AllCompaniesStatistics(model, ClinicId);
            if (searchResult == null)
            {
                // A null statistics result is returned as an empty page with data [] and count 0
                // and status 200, unlike the other actions here, which return 400.
                return Ok(new
                {
                    data = Array.Empty<object>(),
                    count = 0
                });
            }
            return Ok(searchResult);
        }

        [HttpGet]
        [ActionName("getbyid")]
        [Route("{id}")]
        [Authorization(PermissionTypeEnum.Report, PermissionTypeEnum.View)]
        public override async Task<IActionResult> GetById(int id)
        {
            // Delegates unchanged to the base lookup; the override exists to attach the Report and
            // View permissions.
            return await base.GetById(id);
        }
    }
}
