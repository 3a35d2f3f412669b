/*
 * Restricts MVC actions to callers who hold clinic permissions. The attribute stores its
 * permission list and passes it through the type filter. The framework builds the filter with the
 * user service from dependency injection. Before the action runs, the filter reads the first URL
 * path segment as a part type and takes the user and clinic ids from the caller's claims. It then
 * asks the service about each permission, and one grant is enough to let the request through.
 */
using System;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using ClinicService.ClinicUserSection;
using HealthyPlusCore.Enums.Table;
using Microsoft.Extensions.DependencyInjection;

namespace ClinicServer.Middlewares
{
    public class AuthorizationAttribute: TypeFilterAttribute
    {
        public AuthorizationAttribute(params PermissionTypeEnum[] permissionTypes) : base(typeof(AuthorizationAttributeFilter))
        {
            // The framework passes these arguments to the filter constructor before it resolves
            // services, and the outer object array keeps the permission array as a single
            // argument.
            Arguments = new object[] { permissionTypes };
        }
    }
    public class AuthorizationAttributeFilter : IAsyncAuthorizationFilter
    {
        private readonly PermissionTypeEnum[] _permissionTypes;
        private readonly IClinicUserService _clinicUserService;
        public AuthorizationAttributeFilter(PermissionTypeEnum[] permissionTypes,IClinicUserService clinicUserService)
        {
            _permissionTypes = permissionTypes;
            _clinicUserService = clinicUserService;
        }
        public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
        {
            // A path such as "/Part/Action" splits into "", "Part", "Action", so index 1 is the
            // part name; Enum.Parse throws when that segment matches no member.
            var path = context.HttpContext.Request.Path.ToString().Split('/')[1];
            var partType = (PartTypeEnum)Enum.Parse(typeof(PartTypeEnum),path);

            string clinicUserId = GetClinicUserId(context);
            int clinicId =  GetClinicId(context);

            // The first granted permission ends the checks, and an empty list skips the loop, so
            // the request is forbidden.
            foreach (var permision in _permissionTypes)
            {
                var pass = await _clinicUserService.CheckPermission(clinicUserId, clinicId,partType, permision);
                
                if (pass == true)
                    return;
            }

            context.Result = new ForbidResult();
            return;
        }
        private static int GetClinicId(AuthorizationFilterContext context) {
            // A missing or non-numeric claim makes TryParse fail, which throws rather than
            // forbids.
            var isCorrect = int.TryParse(context.HttpContext.User.FindFirst("ClinicId")?.Value, out var clinicId);
            if (isCorrect){
                return clinicId;
            }
            throw new Exception("Error In Read ClinicId From Token");
        }

        private static string GetClinicUserId(AuthorizationFilterContext context) {
            var value = context.HttpContext.User.FindFirst(ClaimTypes.NameIdentifier)?.Value;
            if (string.IsNullOrEmpty(value)){
                throw new Exception("Error In Read ClinicUserId From Token");
            }
            return value;
        }
    }
}
