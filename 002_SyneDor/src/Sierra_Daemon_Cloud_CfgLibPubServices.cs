using System.IO.Compression;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

using Microsoft.Data.SqlClient;
using Newtonsoft.Json;

namespace SyneDor
{
    /// <summary>
    /// Estructura para enviar/almacenar el estado de los servicios instalados
    /// </summary>
    public class ServiceStatus
    {
        public int Id { get; set; }
        /// <summary>
        /// null! suppresses the nullable warning. The value stays null until assigned or
        /// deserialized.
        /// </summary>
        public string Service { get; set; } = null!;
        public int Status { get; set; }
    }

    /// <summary>
    /// Usuario de BD Pdv para enviar/solicitar separadamente 
    /// </summary>
    public class BdPdvUserInfo
    {
        /// <summary>
        /// required forces both values to be set at construction or by the deserializer.
        /// </summary>
        public required string UserName { get; set; }
        public required string Password { get; set; }
    }
    /// <summary>
    /// Respuesta al pedrido de creación de Usuario BD Pdv  
    /// </summary>
    public class BdPdvUserCreationResponse
    {
        public bool Success { get; set; }
        /// <summary>
        /// Status is kept separate from Success, so the numeric code stays available even when
        /// Success is false.
        /// </summary>
        public int Status { get; set; }
        public string? Message { get; set; }
    }

    /// <summary>
    /// Entidad para recibir las urls relacionadas a una Cuenta de Cliente e id de Sitio
    /// </summary>
    public class ClientSiteUrl
    {
        public int Id { get; set; }
        public int Client { get; set; }
        public int Site { get; set; }
        /// <summary>
        /// Url must be filled by the sender. The null! initializer does not guarantee it.
        /// </summary>
        public string Url { get; set; } = null!;
    }


}
