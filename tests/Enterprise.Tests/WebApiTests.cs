using System.Net;
using Xunit;

namespace Enterprise.Tests;

/// <summary>006 routes through the real Program and the SQL Server stand-in.</summary>
[Collection("web")]
public class WebApiTests(WebApi web)
{
    [Fact]
    public async Task Employees_lists_the_seeded_employees()
    {
        web.Sql.ClearLog();
        var response = await web.Api().GetAsync("/api/v1/employees");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("JUAN PEREZ", await response.Content.ReadAsStringAsync());
        Assert.Contains("vwEmp", web.Sql.Log("vwEmp"));
    }
}
