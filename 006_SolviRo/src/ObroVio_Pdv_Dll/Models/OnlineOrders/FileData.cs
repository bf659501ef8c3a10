/*
 * Holds one file record as public get/set properties with no behaviour; Enabled is an int rather
 * than a bool, and Size is a long.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ObroVio_Pdv_Dll.Models.OnlineOrders;

public class FileData
{
    public int Id { get; set; }
    public int System { get; set; }
    public string? FileName { get; set; }
    public string? Version { get; set; }
    public long Size { get; set; }
    public string? Description { get; set; }
    public DateTime LastUpdateOn { get; set; }
    public int Enabled { get; set; }
    public string? Url { get; set; }
}
