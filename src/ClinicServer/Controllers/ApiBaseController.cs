using System.Security.Claims;
using HealthyPlusCore;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers
{
    [ApiController]
    [Authorize]
    [Route("[controller]/[action]")]
    public class ApiBaseController : ControllerBase
    {
        protected int ClinicId => int.Parse(User.FindFirstValue("ClinicId"));
        protected string ClinicUserId => User.FindFirstValue(ClaimTypes.NameIdentifier);
        protected string Lang => Request.Headers["Lang"].FirstOrDefault() ?? "en";
    }

    public class ApiBaseBusinessController<TEntity, TViewModel, TService> : ApiBaseController
        where TService : IBaseBusinessService<TEntity, TViewModel>
    {
        protected TService ser;

        public ApiBaseBusinessController()
        {
        }

        public ApiBaseBusinessController(TService service)
        {
            ser = service;
        }

        [HttpGet]
        [ActionName("getall")]
        public virtual async Task<IActionResult> GetAll()
        {
            var result = await ser.GetAll(ClinicId, ClinicUserId);
            return result == null ? BadRequest() : Ok(result);
        }

        [HttpGet]
        [ActionName("getbyid")]
        [Route("{id}")]
        public virtual async Task<IActionResult> GetById(int id)
        {
            var result = await ser.GetById(id, ClinicId, ClinicUserId);
            return result == null ? BadRequest() : Ok(result);
        }

        [HttpPost]
        [ActionName("insert")]
        public virtual async Task<IActionResult> Insert(TViewModel model)
        {
            var result = await ser.Insert(model, ClinicId, ClinicUserId);
            return result == null ? BadRequest() : Ok(result);
        }

        [HttpPut]
        [ActionName("edit")]
        public virtual async Task<IActionResult> Edit(TViewModel model)
        {
            var result = await ser.Edit(model, ClinicId, ClinicUserId);
            return result == null ? BadRequest() : Ok(result);
        }

        [HttpDelete]
        [ActionName("delete")]
        [Route("{id}")]
        public virtual async Task<IActionResult> Delete(int id)
        {
            return await ser.Delete(id, ClinicId, ClinicUserId) ? Ok() : BadRequest();
        }
    }

    public class ApiBaseSystemLookupController<TEntity, TViewModel, TService> : ApiBaseController
        where TService : IBaseSystemLookupService<TEntity, TViewModel>
    {
        protected TService ser;

        public ApiBaseSystemLookupController()
        {
        }

        public ApiBaseSystemLookupController(TService service)
        {
            ser = service;
        }

        [HttpGet]
        [ActionName("getall")]
        public virtual async Task<IActionResult> GetAll()
        {
            return Ok(await ser.GetAll());
        }

        [HttpGet]
        [ActionName("getbyid")]
        [Route("{id}")]
        public virtual async Task<IActionResult> GetById(int id)
        {
            var result = await ser.GetById(id);
            return result == null ? BadRequest() : Ok(result);
        }
    }
}
