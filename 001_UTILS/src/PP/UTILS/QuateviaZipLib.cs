using System;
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
		/// Extrait tout le contenu d'une archive zip dans un dossier (les fichiers existants sont remplacés) ;
		/// une entrée qui sortirait du dossier (chemin absolu, segment "..") lève une exception
		/// </summary>
		/// <param name="zipFile">archive à décompresser</param>
		/// <param name="folder">dossier de destination</param>
		public void Unzip2Folder(string zipFile, string folder)
		{
			// les "\" sont des séparateurs, comme pour MONO_IOMAP
			string sDossier = Path.GetFullPath(folder.Replace('\\', Path.DirectorySeparatorChar)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			using (ZipArchive archive = ZipFile.OpenRead(zipFile))
			{
				foreach (ZipArchiveEntry entry in archive.Entries)
				{
					// GetFullPath collapses ".." segments, so the prefix check below compares the
					// real target path.
					string sDest = Path.GetFullPath(Path.Combine(sDossier, entry.FullName.Replace('\\', Path.DirectorySeparatorChar)));
					// sDossier always ends with a separator, so a sibling folder such as "dest2"
					// cannot pass for "dest".
					if (!sDest.StartsWith(sDossier, StringComparison.Ordinal))
					{
						throw new IOException("L'entrée " + entry.FullName + " de l'archive " + zipFile + " sort du dossier de destination");
					}
					Directory.CreateDirectory(Path.GetDirectoryName(sDest));
					// Directory entries have an empty Name; only their folder is created.
					if (entry.Name != "")
					{
						entry.ExtractToFile(sDest, true);
					}
				}
			}
		}
	}
}
