namespace SyneDor.utils;

/// <summary>
/// Update check of the console ("Buscar Actualizaciones"). FrmMain only creates it on load; no caller asks it
/// for anything yet.
/// </summary>
public class UpdateApp
{
}
