/*
 * Provides the ClinicBank endpoints entirely through the inherited business controller, whose
 * actions use the IClinicBankService stored in ser here.
 */
using ClinicModel.ClinicSection;
using ClinicService.ClinicSection;
using ClinicServer.Middlewares;
using HealthyPlusCore.Enums.Table;
using HealthyPlusModel.ClinicSection;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.ClinicSection;

public class ClinicBankController : ApiBaseBusinessController<ClinicBank, ClinicBankViewModel, IClinicBankService>
{
    public ClinicBankController(IClinicBankService service)
    {
        ser = service;
    }
}
