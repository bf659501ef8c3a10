using System;
using System.IO;
using System.IO.Compression;

namespace TestOrdersAPIv1;

/// <summary>
/// Files SendData keeps of each order: the request zipped as OrderRequest.zip and the reply as
/// OrderResponse.json, the file SendData looks for to pick the folder next time.
/// </summary>
public static class ordenarNotazip
{
	public static bool CreateJsonZipFile(string dir, string json)
	{
		try
		{
			using (ZipArchive zip = new ZipArchive(File.Create(Path.Combine(dir, "OrderRequest.zip")), ZipArchiveMode.Create))
			using (StreamWriter writer = new StreamWriter(zip.CreateEntry("OrderRequest.json").Open()))
			{
				writer.Write(json);
			}
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

	public static void SaveJsonResOrder(string dir, string json)
	{
		File.WriteAllText(Path.Combine(dir, "OrderResponse.json"), json);
	}
}
