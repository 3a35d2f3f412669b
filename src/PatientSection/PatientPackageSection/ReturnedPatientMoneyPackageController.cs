/*
 * Binds the generic business controller to ReturnedPatientMoneyPackage, its view model and
 * IReturnedPatientMoneyPackageService. Every endpoint comes from that base class, which uses the
 * service stored in ser.
 */
using ClinicModel.PatientSection.PatientPackageSection;
using ClinicService.PatientSection.PatientPackageSection;
using HealthyPlusModel.PatientSection.PatientPackageSection;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.PatientSection.PatientPackageSection
{
    public class ReturnedPatientMoneyPackageController : ApiBaseBusinessController<ReturnedPatientMoneyPackage, ReturnedPatientMoneyPackageViewModel, IReturnedPatientMoneyPackageService>
    {
        public ReturnedPatientMoneyPackageController(IReturnedPatientMoneyPackageService service)
        {
            ser = service;
        }
    }
}
