using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using LEDDA2.Metier;
using QUATEVIA.API.PP.UTILS.BD;

namespace LEDDA.Tests
{
	/// <summary>Dossier de LEDDA (celui du programme lancé), remise à neuf de sa base, réponses aux dialogues</summary>
	internal static class Outils
	{
		internal static string App
		{
			// LEDDA's files are expected beside the executable running the tests.
			get { return new FileInfo(Application.ExecutablePath).DirectoryName; }
		}

		internal static string Cnx
		{
			get { return "provider = Microsoft.Jet.OLEDB.4.0;Data Source=" + App + "/sys/bd/datim.mdb"; }
		}

		/// <summary>Dossier de données des tests, hors du dossier de LEDDA</summary>
		internal static string Donnees
		{
			get { return Path.Combine(Path.GetTempPath(), "ledda-tests"); }
		}

		internal static string[] Lignes(string sql)
		{
			return new AccesBD(Cnx).doREQ_SEL_DT(sql, "T").Rows.Cast<DataRow>()
				.Select(r => string.Join("|", r.ItemArray.Select(v => Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)))).ToArray();
		}

		internal static CTraitements Reinit()
		{
			string bd = App + "/sys/bd/datim.mdb";
			// Some tests move the current directory to Donnees; each reset moves it back.
			Directory.SetCurrentDirectory(App);
			// The first run keeps an untouched copy of the base, and every reset restores from it.
			if (!File.Exists(bd + ".orig"))
				File.Copy(bd, bd + ".orig");
			// Leftover journal files would not match the restored base.
			File.Delete(bd + "-wal");
			File.Delete(bd + "-shm");
			File.Copy(bd + ".orig", bd, true);
			foreach (string d in new[] { App + "/sys/wks", App + "/wks", App + "/sauvegarde", App + "/ref", Donnees })
				if (Directory.Exists(d))
					Directory.Delete(d, true);
			Directory.CreateDirectory(Donnees);
			return new CTraitements(App);
		}

		/// <summary>Appelle un gestionnaire d'événement privé d'un formulaire ; renvoie le message de l'exception levée</summary>
		internal static string Cliquer(object form, string handler)
		{
			try
			{
				// Handlers receive a null sender and EventArgs.Empty.
				form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
				return null;
			}
			catch (TargetInvocationException e)
			{
				// Reflection wraps the handler's exception; the tests compare the inner message.
				return e.InnerException.Message;
			}
		}

		internal static T Champ<T>(object form, string nom)
		{
			return (T)form.GetType().GetField(nom, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		/// <summary>Pendant l'action, relève le texte de chaque boîte de message et valide chaque dialogue modal
		/// (OK, Open, Save, ou le bouton donné ; avec le nom de fichier saisi s'il est donné) ; renvoie les messages affichés</summary>
		internal static List<string> Dialogues(Action action, string fichier = null, string bouton = null)
		{
			List<string> messages = new List<string>();
			// A WinForms timer ticks through the message loop that modal dialogs run, so it can
			// answer dialogs opened by the action.
			Timer t = new Timer { Interval = 200 };
			t.Tick += (s, e) =>
			{
				foreach (Form f in Application.OpenForms)
				{
					// Message boxes are recognized by their private msgbox_text field; their first
					// button is clicked.
					FieldInfo texte = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
					if (texte != null)
					{
						messages.Add((string)texte.GetValue(f));
						((Button[])f.GetType().GetField("buttons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f))[0].PerformClick();
						// Handles one dialog per tick.
						return;
					}
					foreach (Control c in f.Controls)
						if (c is Button && (bouton != null ? c.Text == bouton : c.Text == "OK" || c.Text == "Open" || c.Text == "Save"))
						{
							// The file name is typed only in file dialogs, never before "OK".
							if (fichier != null && c.Text != "OK")
								f.Controls.OfType<ComboBox>().First(b => b.DropDownStyle == ComboBoxStyle.DropDown).Text = fichier;
							((Button)c).PerformClick();
							return;
						}
				}
			};
			t.Start();
			try
			{
				action();
			}
			finally
			{
				// The timer is stopped even when the action throws, so it cannot click into a
				// later test.
				t.Stop();
				t.Dispose();
			}
			return messages;
		}
	}
}
