using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using GalsaTo.Interfaces.PdvData;
using GalsaTo.Models;
using ObroVio_Pdv_PublicVariables;
using GalsaTo.Interfaces.Pdv;
using ObroVio_Pdv_PublicVariables.Interfaces;

namespace GalsaTo.Services.Pdv
{
    /// <summary>
    ///     Clase base para iniciar transacciones respecto de un PDV
    /// </summary>
    public partial class Pdv : IPdv
    {
    }
}
