/*
 * Declares an asynchronous employee read whose id argument defaults to "%".
 */
using GalsaTo.Models;
using System.Collections.Generic;
namespace GalsaTo.Interfaces;

public interface IEmployeesOnlineOrders
{
    Task<List<Employee>> ReadEmployeesAsync(string id = "%");
}
