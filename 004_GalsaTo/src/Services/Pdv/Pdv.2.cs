using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using GalsaTo.Interfaces.PdvData;
using GalsaTo.Models;
using ElraTo;
using GalsaTo.Interfaces.Pdv;
using ElraTo.Interfaces;

namespace GalsaTo.Services.Pdv
{
    /// <summary>
    ///     Clase base para iniciar transacciones respecto de un PDV
    /// </summary>
    public partial class Pdv : IPdv
    {
    }
}
