using Microsoft.AspNetCore.Mvc;

namespace SolviRo.Controllers.v1
{
    /// <summary>
    /// Orders controller (orders, local orders, status) that BackendController logs under; its
    /// actions are not written yet.
    /// </summary>
    public class OnlineOrdersController : ControllerBase
    {
    }
}
