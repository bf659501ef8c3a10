namespace SyneDor.Sql;

/// <summary>
/// Queries of FrmMain's start-up load: whether a database is attached, and the BdPdv catalogues behind the
/// sales type, terminal and employee combos (value column and "value - description" text); the orders tables.
/// </summary>
internal static class FrmMainSql
{
    // The orders database's tables that FrmCat shows ("Validar Bd Orders" counts their rows).
    public static readonly string[] OrdersTables = ["localorders", "orderlog", "delaytrafficlight", "pdvcdxvoidoutbox"];

    public const string DatabaseExists = "SELECT COUNT(*) FROM master.dbo.sysdatabases WHERE name = @database";

    public const string SalesTypes =
        "SELECT PdvTpo_Cve, CONCAT(PdvTpo_Cve, ' - ', LTRIM(RTRIM(PdvTpo_Des))) AS Cve_Des FROM PdvTpo ORDER BY PdvTpo_Cve";

    public const string Terminals =
        "SELECT PdvPos_Cve, CONCAT(RTRIM(PdvPos_Cve), ' - ', LTRIM(RTRIM(PdvPos_Des))) AS Cve_Des FROM PdvPos ORDER BY PdvPos_Cve";

    public const string Employees =
        "SELECT PdvEmp_Cve, CONCAT(RTRIM(PdvEmp_Cve), ' - ', LTRIM(RTRIM(PdvEmp_NomL))) AS Cve_Des FROM PdvEmp ORDER BY PdvEmp_Cve";
}
