using System.IO;
using System.IO.Compression;

namespace QUATEVIA.API.PP.UTILS
{
	/// <summary>
	/// Décompression des archives zip (feuille d'extraction, archives GENRSA, kit de références)
	/// </summary>
	public class QuateviaZipLib
	{
		public QuateviaZipLib()
		{
		}

		/// <summary>
		/// Extrait tout le contenu d'une archive zip dans un dossier (les fichiers existants sont remplacés)
		/// </summary>
		/// <param name="zipFile">archive à décompresser</param>
		/// <param name="folder">dossier de destination</param>
		public void Unzip2Folder(string zipFile, string folder)
		{
			using (ZipArchive archive = ZipFile.OpenRead(zipFile))
			{
				foreach (ZipArchiveEntry entry in archive.Entries)
				{
					string sDest = Path.Combine(folder, entry.FullName);
					Directory.CreateDirectory(Path.GetDirectoryName(sDest));
					if (entry.Name != "")
					{
						entry.ExtractToFile(sDest, true);
					}
				}
			}
		}
	}
}
