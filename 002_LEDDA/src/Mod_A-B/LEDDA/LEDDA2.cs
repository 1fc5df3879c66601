/*
 * Main window of a two-stage workflow that loads a zipped extraction sheet, runs processing on it
 * and exports archives before and after a random draw. All file and database work is handed to a
 * CTraitements instance held in oTrt. Module A loads the sheet, either at startup from the path
 * stored in the database or through a file dialog. It then processes it with parameters read back
 * from the database and exports a candidate archive plus a config file. Module B imports a
 * returned archive, processes the selected RSS list and builds an output archive through
 * ExtractDatim.DllSecur. Handlers share state through oTrt.ArrayParam, _StrFe and _PathAno, so
 * Module A processing and export depend on a sheet having been loaded first.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Configuration;

using ExtractDatim;
using System.Diagnostics;
using LEDDA2.Metier;
using LEDDA2.Fichiers;
using System.Data.SqlClient;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlTypes;

namespace LEDDA2
{
	public class LEDDAForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Controls created in InitializeComponent; the read-only TextBoxes lblFicDatim and
		/// lblFicCtlTAS hold the chosen archive paths, and later handlers read their Text back as
		/// the file to work on.
		/// </summary>
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button btnTrtModA;
		private System.Windows.Forms.Button btnExportModA;
		private System.Windows.Forms.Button btnQuitter;
		private System.Windows.Forms.ProgressBar pBar;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Button btnListNumRSS;
		private System.Windows.Forms.TextBox lblFicCtlTAS;
		private System.Windows.Forms.Button btnClrModB;
		private System.Windows.Forms.Button btnRechModB;
		private System.Windows.Forms.Button btnTrtModB;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Button btnExportModB;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.Button btnClrModA;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox lblFicDatim;
		private System.Windows.Forms.Button btnRechModA;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Label lblParam;

		// Déclaration de la couche métier
		private CTraitements oTrt;
		/// <summary>
		/// Permet de récupérer l'année lue dans le fichier d'extraction.
		/// </summary>
		public string apAnnee
		{
			// These ap* getters only reflect values set by AfficheParam; before its first call
			// they return "" (or "FALSE" for the three activity flags), which AfficheParam treats
			// as absent.
			get { return _apAnnee ?? ""; }
		}
		
		public string apTrimestre
		{
			get
			{
				return _apTrimestre ?? "";
			}
		}
		
		public string apFiness
		{
			get
			{
				return _apFiness ?? "";
			}
		}
		
		public string apStatut
		{
			get
			{
				return _apStatut ?? "";
			}
		}

		public string apTypEtab
		{
			get
			{
				return _apTypEtab ?? "";
			}
		}

		public string apSsr
		{
			get 
			{
				return _apSsr ?? "FALSE";
			}
		}

		public string apLongSej
		{
			get 
			{
				return _apLongSej ?? "FALSE";
			}
		}

		public string apPsy
		{
			get 
			{
				return _apPsy ?? "FALSE";
			}
		}

		public string apSignRef
		{
			get 
			{
				return _apSignRef ?? "";
			}
		}

		/// <summary>
		/// Recomputed from the executable's location on every read, so _PathApplication is
		/// overwritten each time; every config-relative path is built by plain concatenation onto
		/// this directory.
		/// </summary>
		public string PathApplication
		{ get
			{
				System.IO.FileInfo ficApp = new System.IO.FileInfo(Application.ExecutablePath);
				_PathApplication = ficApp.DirectoryName;
				return _PathApplication;
			}
		}

		/// <summary>
		/// Set as a side effect of RechDossierSwg in the Module A processing and Module B import
		/// handlers; null until one of them has run.
		/// </summary>
		public string PathAno
		{
			get{ return _PathAno; }
		}

		/// <summary>
		/// Filled by ChargerFe from CopieStrFe and passed later to tt_DATIM and CreerFicConfig, so
		/// it stays null if no sheet has been loaded.
		/// </summary>
		public string StrFe
		{
			get{ return _StrFe; }
		}
		
		// Variables privées pour les propriétés
		string _apAnnee = null;
		/// <summary>
		/// Backing fields stay null until AfficheParam finds the matching parameter name; the
		/// getters map null to their defaults.
		/// </summary>
		string _apTrimestre = null;
		string _apFiness = null;
		string _apStatut = null;
		string _apTypEtab = null;
		string _apSsr = null;
		string _apLongSej = null;
		string _apPsy = null;
		string _apSignRef = null;

		string _PathApplication = null;
		string _PathAno = null;
		string _StrFe = null;

		/// <summary>
		/// Designer container disposed in Dispose; the dialogs and menu are not added to it.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menu;
		private System.Windows.Forms.Button btnAfficherEffectif;

		/// <summary>
		/// The business layer must exist before the Load event fires, since LEDDAForm_Load calls
		/// oTrt.FePath and ChargerFe.
		/// </summary>
		public LEDDAForm()
		{
			InitializeComponent();
			// Initilisation Application
			oTrt = new CTraitements(this.PathApplication);
		}

		/// <summary>
		/// Libération des ressources.
		/// </summary>
		protected override void Dispose( bool disposing)
		{
			// Only managed components are released when called from Dispose(); the base call runs
			// in both cases.
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Code généré par le Concepteur Windows Form
		/// <summary>
		/// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
		/// le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(LEDDAForm));
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.btnAfficherEffectif = new System.Windows.Forms.Button();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.lblParam = new System.Windows.Forms.Label();
			this.btnClrModA = new System.Windows.Forms.Button();
			this.lblFicDatim = new System.Windows.Forms.TextBox();
			this.btnRechModA = new System.Windows.Forms.Button();
			this.btnTrtModA = new System.Windows.Forms.Button();
			this.btnExportModA = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.btnQuitter = new System.Windows.Forms.Button();
			this.pBar = new System.Windows.Forms.ProgressBar();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.btnListNumRSS = new System.Windows.Forms.Button();
			this.lblFicCtlTAS = new System.Windows.Forms.TextBox();
			this.btnClrModB = new System.Windows.Forms.Button();
			this.btnRechModB = new System.Windows.Forms.Button();
			this.btnTrtModB = new System.Windows.Forms.Button();
			this.label5 = new System.Windows.Forms.Label();
			this.btnExportModB = new System.Windows.Forms.Button();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menu = new System.Windows.Forms.MenuItem();
			this.groupBox1.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.BackColor = System.Drawing.Color.LightSteelBlue;
			this.groupBox1.Controls.Add(this.btnAfficherEffectif);
			this.groupBox1.Controls.Add(this.groupBox3);
			this.groupBox1.Controls.Add(this.btnClrModA);
			this.groupBox1.Controls.Add(this.lblFicDatim);
			this.groupBox1.Controls.Add(this.btnRechModA);
			this.groupBox1.Controls.Add(this.btnTrtModA);
			this.groupBox1.Controls.Add(this.btnExportModA);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(688, 256);
			this.groupBox1.TabIndex = 8;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Avant tirage au sort (Module A)";
			// 
			// btnAfficherEffectif
			// 
			this.btnAfficherEffectif.Cursor = System.Windows.Forms.Cursors.Default;
			this.btnAfficherEffectif.Location = new System.Drawing.Point(256, 224);
			this.btnAfficherEffectif.Name = "btnAfficherEffectif";
			this.btnAfficherEffectif.Size = new System.Drawing.Size(200, 23);
			this.btnAfficherEffectif.TabIndex = 25;
			this.btnAfficherEffectif.Text = "Liste des effectifs";
			this.btnAfficherEffectif.Click += new System.EventHandler(this.btnAfficherEffectif_Click);
			// 
			// groupBox3
			// 
			this.groupBox3.BackColor = System.Drawing.Color.LightSteelBlue;
			this.groupBox3.Controls.Add(this.lblParam);
			this.groupBox3.Location = new System.Drawing.Point(16, 16);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(656, 160);
			this.groupBox3.TabIndex = 24;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Paramètres";
			// 
			// lblParam
			// 
			this.lblParam.BackColor = System.Drawing.Color.Lavender;
			this.lblParam.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblParam.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblParam.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(192)));
			this.lblParam.Location = new System.Drawing.Point(24, 24);
			this.lblParam.Name = "lblParam";
			this.lblParam.Size = new System.Drawing.Size(616, 128);
			this.lblParam.TabIndex = 0;
			this.lblParam.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// btnClrModA
			// 
			this.btnClrModA.Image = ((System.Drawing.Image)(resources.GetObject("btnClrModA.Image")));
			this.btnClrModA.Location = new System.Drawing.Point(640, 184);
			this.btnClrModA.Name = "btnClrModA";
			this.btnClrModA.Size = new System.Drawing.Size(24, 23);
			this.btnClrModA.TabIndex = 22;
			this.btnClrModA.Click += new System.EventHandler(this.btnClrModA_Click);
			// 
			// lblFicDatim
			// 
			this.lblFicDatim.BackColor = System.Drawing.Color.Lavender;
			this.lblFicDatim.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblFicDatim.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(192)));
			this.lblFicDatim.Location = new System.Drawing.Point(184, 184);
			this.lblFicDatim.Name = "lblFicDatim";
			this.lblFicDatim.ReadOnly = true;
			this.lblFicDatim.Size = new System.Drawing.Size(416, 23);
			this.lblFicDatim.TabIndex = 23;
			this.lblFicDatim.Text = "";
			// 
			// btnRechModA
			// 
			this.btnRechModA.Image = ((System.Drawing.Image)(resources.GetObject("btnRechModA.Image")));
			this.btnRechModA.Location = new System.Drawing.Point(608, 184);
			this.btnRechModA.Name = "btnRechModA";
			this.btnRechModA.Size = new System.Drawing.Size(24, 23);
			this.btnRechModA.TabIndex = 21;
			this.btnRechModA.Click += new System.EventHandler(this.btnRechModA_Click);
			// 
			// btnTrtModA
			// 
			this.btnTrtModA.Cursor = System.Windows.Forms.Cursors.Default;
			this.btnTrtModA.Location = new System.Drawing.Point(8, 224);
			this.btnTrtModA.Name = "btnTrtModA";
			this.btnTrtModA.Size = new System.Drawing.Size(176, 23);
			this.btnTrtModA.TabIndex = 10;
			this.btnTrtModA.Text = "Traiter";
			this.btnTrtModA.Click += new System.EventHandler(this.btnTrtModA_Click);
			// 
			// btnExportModA
			// 
			this.btnExportModA.Location = new System.Drawing.Point(504, 224);
			this.btnExportModA.Name = "btnExportModA";
			this.btnExportModA.Size = new System.Drawing.Size(176, 23);
			this.btnExportModA.TabIndex = 7;
			this.btnExportModA.Text = "Exporter";
			this.btnExportModA.Click += new System.EventHandler(this.btnExportModA_Click);
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(16, 184);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(176, 21);
			this.label1.TabIndex = 20;
			this.label1.Text = "Feuille d\'extraction DATIM";
			// 
			// btnQuitter
			// 
			this.btnQuitter.Location = new System.Drawing.Point(624, 400);
			this.btnQuitter.Name = "btnQuitter";
			this.btnQuitter.TabIndex = 9;
			this.btnQuitter.Text = "Quitter";
			this.btnQuitter.Click += new System.EventHandler(this.btnQuitter_Click);
			// 
			// pBar
			// 
			this.pBar.Enabled = false;
			this.pBar.Location = new System.Drawing.Point(8, 400);
			this.pBar.Name = "pBar";
			this.pBar.Size = new System.Drawing.Size(568, 23);
			this.pBar.TabIndex = 10;
			this.pBar.Visible = false;
			// 
			// groupBox2
			// 
			this.groupBox2.BackColor = System.Drawing.Color.LightSteelBlue;
			this.groupBox2.Controls.Add(this.btnListNumRSS);
			this.groupBox2.Controls.Add(this.lblFicCtlTAS);
			this.groupBox2.Controls.Add(this.btnClrModB);
			this.groupBox2.Controls.Add(this.btnRechModB);
			this.groupBox2.Controls.Add(this.btnTrtModB);
			this.groupBox2.Controls.Add(this.label5);
			this.groupBox2.Controls.Add(this.btnExportModB);
			this.groupBox2.Location = new System.Drawing.Point(8, 272);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(688, 112);
			this.groupBox2.TabIndex = 7;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Après tirage au sort (Module B)";
			// 
			// btnListNumRSS
			// 
			this.btnListNumRSS.Location = new System.Drawing.Point(240, 72);
			this.btnListNumRSS.Name = "btnListNumRSS";
			this.btnListNumRSS.Size = new System.Drawing.Size(212, 23);
			this.btnListNumRSS.TabIndex = 28;
			this.btnListNumRSS.Text = "Liste des n° RSS à contrôler";
			this.btnListNumRSS.Click += new System.EventHandler(this.btnListNumRSS_Click);
			// 
			// lblFicCtlTAS
			// 
			this.lblFicCtlTAS.BackColor = System.Drawing.Color.Lavender;
			this.lblFicCtlTAS.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblFicCtlTAS.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(192)));
			this.lblFicCtlTAS.Location = new System.Drawing.Point(184, 24);
			this.lblFicCtlTAS.Name = "lblFicCtlTAS";
			this.lblFicCtlTAS.ReadOnly = true;
			this.lblFicCtlTAS.Size = new System.Drawing.Size(424, 23);
			this.lblFicCtlTAS.TabIndex = 27;
			this.lblFicCtlTAS.Text = "";
			// 
			// btnClrModB
			// 
			this.btnClrModB.Image = ((System.Drawing.Image)(resources.GetObject("btnClrModB.Image")));
			this.btnClrModB.Location = new System.Drawing.Point(648, 24);
			this.btnClrModB.Name = "btnClrModB";
			this.btnClrModB.Size = new System.Drawing.Size(24, 23);
			this.btnClrModB.TabIndex = 26;
			this.btnClrModB.Click += new System.EventHandler(this.btnClrModB_Click);
			// 
			// btnRechModB
			// 
			this.btnRechModB.Image = ((System.Drawing.Image)(resources.GetObject("btnRechModB.Image")));
			this.btnRechModB.Location = new System.Drawing.Point(616, 24);
			this.btnRechModB.Name = "btnRechModB";
			this.btnRechModB.Size = new System.Drawing.Size(24, 23);
			this.btnRechModB.TabIndex = 25;
			this.btnRechModB.Click += new System.EventHandler(this.btnRechModB_Click);
			// 
			// btnTrtModB
			// 
			this.btnTrtModB.Location = new System.Drawing.Point(8, 72);
			this.btnTrtModB.Name = "btnTrtModB";
			this.btnTrtModB.Size = new System.Drawing.Size(176, 23);
			this.btnTrtModB.TabIndex = 24;
			this.btnTrtModB.Text = "Traiter";
			this.btnTrtModB.Click += new System.EventHandler(this.btnTrtModB_Click);
			// 
			// label5
			// 
			this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label5.Location = new System.Drawing.Point(8, 24);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(168, 32);
			this.label5.TabIndex = 22;
			this.label5.Text = "Fichier numéros RSS définitifs";
			// 
			// btnExportModB
			// 
			this.btnExportModB.Location = new System.Drawing.Point(504, 72);
			this.btnExportModB.Name = "btnExportModB";
			this.btnExportModB.Size = new System.Drawing.Size(176, 23);
			this.btnExportModB.TabIndex = 17;
			this.btnExportModB.Text = "Exporter";
			this.btnExportModB.Click += new System.EventHandler(this.btnExportModB_Click);
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem1});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menu});
			this.menuItem1.Text = "Outils";
			// 
			// menu
			// 
			this.menu.Index = 0;
			this.menu.Text = "Chemin de l\'application d\'anonymisation";
			this.menu.Click += new System.EventHandler(this.menu_Click);
			// 
			// LEDDAForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 16);
			this.BackColor = System.Drawing.Color.AliceBlue;
			this.ClientSize = new System.Drawing.Size(714, 435);
			this.Controls.Add(this.btnQuitter);
			this.Controls.Add(this.pBar);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.ForeColor = System.Drawing.Color.MediumBlue;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "LEDDAForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "LEDDAForm";
			this.Load += new System.EventHandler(this.LEDDAForm_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Point d'entrée principal de l'application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Exception sortie d'un gestionnaire d'événement : avertissement, comme sous .NET Framework (Mono fermerait la fenêtre)
			Application.ThreadException += delegate(object sender, System.Threading.ThreadExceptionEventArgs e) { MessageBox.Show(e.Exception.Message, "Avertissement", MessageBoxButtons.OK, MessageBoxIcon.Warning); };
			// Runs the message loop; exceptions escaping any handler on this thread go to the
			// ThreadException handler above instead of ending the process.
			Application.Run(new LEDDAForm());
		}
		/*--------------------------------------------------*/
		/* Evènements de l'interface 
		/*--------------------------------------------------*/

		///// <summary>
		///// Charge une fichier d'extraction et alimente la base de données associée.
		///// </summary>
		private void ChargerFe(string NomFe)
		{
			// The steps run in order, and any failure stops the rest: the sheet is verified,
			// imported, copied next to the executable, then StrFe and the parameters are copied
			// before being displayed.
			try
			{
				// Vérification de la présence du fichier
				oTrt.VerifFe(NomFe);
				// Si fichier existe
				oTrt.ImportFe(NomFe);
				// Copie du fichier *.ZIP dans le dossier de l'application
				oTrt.CopieFe(this.PathApplication, NomFe);
				// Copie le fichier StrFe dans le dossier de l'application
				_StrFe = oTrt.CopieStrFe(NomFe);
				// ArrayParam is expected to be filled by ImportFe above; it is both persisted and
				// displayed from the same array.
				oTrt.CopieParamConfig(this.PathApplication, oTrt.ArrayParam);
				// Affiche infos FE
				AfficheParam(oTrt.ArrayParam);
			}
			catch(Exception Ex)
			{
				// Rewraps with the same message and the original inner exception, so callers using
				// GetBaseException().Message still get the innermost message.
				throw new Exception(Ex.Message, Ex.InnerException);
			}		
		}
		/*--------------------------------------------------*/
		/* Traitements de l'interface 
		/*--------------------------------------------------*/

		//Rechercher un fichier

		private void btnRechModA_Click(object sender, System.EventArgs e)
		{
			// Same dialog object is reused by the Module B import, so each handler resets all its
			// settings before showing it.
			openFileDialog1.InitialDirectory = ".";
			openFileDialog1.AddExtension = true;
			openFileDialog1.CheckPathExists = true;
			openFileDialog1.Filter = "Fichier compressé (*.zip)|*.zip|Tous les fichiers (*.*)|*.*";
			openFileDialog1.Title = "Importation d'un fichier de requêtes DATIM";
			
			if(DialogResult.OK == openFileDialog1.ShowDialog())
			{
				try
				{
					this.Cursor=Cursors.AppStarting;
					// The path is shown before loading, so it stays in the box even if ChargerFe
					// fails.
					lblFicDatim.Text = openFileDialog1.FileName;
					ChargerFe(lblFicDatim.Text);
					MessageBox.Show("Chargement de la feuille d'extraction terminée","Information",MessageBoxButtons.OK,MessageBoxIcon.Information );
				}
				catch(Exception Ex)
				{
					MessageBox.Show(Ex.GetBaseException().Message,"Avertissement",MessageBoxButtons.OK ,MessageBoxIcon.Warning);
				}
				this.Cursor=Cursors.Default;
			}
		}
		#region Module A : traitements
		private void btnTrtModA_Click(object sender, System.EventArgs e)
		{
			// These locals start as parameter names and several are then reused to hold the values
			// read back under those names.
			string sSignData = "signdata";
			string sStatut = "statut";
			string sFiness = "FINESS";
			string sPeriode = "periode";
			string sAnnee = "annee";
			string sSsr = "ssr";
			string sLongSej = "longsej";
			string sPsy = "psy";
			string sTypEtab = "typetab";
			string sFinessVal;
			string FicTra = string.Empty;
			string ZipFeOut;
			int iDemImport;
			bool bSsr = false, bLongSej = false, bPsy = false;

			// WksOut is the working output folder inside the application directory; it is read
			// from and then deleted at the end of a successful run.
			string WksOut = PathApplication + ConfigurationSettings.AppSettings.Get("WksOut");
			string bd = PathApplication + ConfigurationSettings.AppSettings.Get("bd");
			string prov = "provider = Microsoft.Jet.OLEDB.4.0;Data Source=" + bd;

			if (File.Exists(lblFicDatim.Text))
			{
				try
				{
					// Chargement RSS
					this.Cursor = System.Windows.Forms.Cursors.AppStarting;
					// Récupération paramètres
					sSignData = oTrt.RechBDDParamByNom(PathApplication, sSignData);
					sFinessVal = oTrt.RechBDDParamByNom(PathApplication, sFiness);
					sPeriode = oTrt.RechBDDParamByNom(PathApplication, sPeriode);
					sAnnee = oTrt.RechBDDParamByNom(PathApplication, sAnnee);
					sStatut = oTrt.RechBDDParamByNom(PathApplication, sStatut);
					// Flags are true only when the stored text equals "TRUE" ignoring case; any
					// other value, including empty, leaves them false.
					if (oTrt.RechBDDParamByNom(PathApplication, sSsr).ToUpper() == "TRUE") {bSsr = true;}
					if (oTrt.RechBDDParamByNom(PathApplication, sLongSej).ToUpper() == "TRUE") {bLongSej = true;}
					if (oTrt.RechBDDParamByNom(PathApplication, sPsy).ToUpper() == "TRUE") {bPsy = true;}
					sTypEtab = oTrt.RechBDDParamByNom(PathApplication, sTypEtab);
					// Resolves the external application's backup folder from the statut value; a
					// statut other than "1" or "2" throws here and aborts the whole run.
					_PathAno = RechDossierSwg(PathApplication, sStatut);
					oTrt.RechercheRSSToBDD(PathApplication, sFinessVal, sPeriode, sAnnee, sStatut, sSignData, PathAno);
					// ZipFeOut = Recherche du fichier zip (FE export depuis l'application DATIM
					ZipFeOut = oTrt.RecupFicZip(PathApplication, "out", "*.rsa", WksOut);
					FicTra = oTrt.RecupFicZip(PathApplication, "out", "*.tra.txt", WksOut);
					// Transcodification de l'index RSS
					oTrt.TranscodIndexRSS(PathApplication, FicTra);
					// Passed to tt_DATIM as a fixed value in this handler.
					iDemImport = 1;
					
					// The four Convert.ToInt32 calls throw a FormatException if statut, annee,
					// periode or typetab is not numeric; it lands in the catch below like any
					// other failure.
					oTrt.tt_DATIM(prov, PathApplication, StrFe, ZipFeOut, sFinessVal, bSsr, bLongSej, bPsy
						, iDemImport ,Convert.ToInt32(sStatut) ,Convert.ToInt32(sAnnee),Convert.ToInt32(sPeriode),Convert.ToInt32(sTypEtab));
					// Récupération des infos utiles suite datim
					oTrt.RecupInfosDatim(PathApplication);
					// Supprimer repertoire out
					oTrt.DeleteFolder(WksOut);
					MessageBox.Show("Récupération de l'archive et traitement DATIM terminés","Information",MessageBoxButtons.OK,MessageBoxIcon.Information );
				}
				catch(Exception Ex)
				{
					// On failure the root message is shown first, then a generic notice; WksOut is
					// not deleted on this path.
					MessageBox.Show(Ex.GetBaseException().Message,"Avertissement",MessageBoxButtons.OK,MessageBoxIcon.Warning );
					MessageBox.Show("Traitement erroné","Avertissement",MessageBoxButtons.OK,MessageBoxIcon.Warning );
				}
				this.Cursor=Cursors.Default;
			}
			else
			{
				// Only the path in the text box is checked; a cleared box leads here as well.
				MessageBox.Show("Feuille d'extraction introuvable !","Avertissement",MessageBoxButtons.OK,MessageBoxIcon.Warning );
			}
		}
		#endregion

		#region Module A : exportation du fichier destiné au Module B

		/// <summary>
		/// Reads the candidate RSS table, asks where to save it, then writes the candidate archive
		/// and a config file built from the stored parameters, and finally deletes WksOut.
		/// </summary>
		private void btnExportModA_Click(object sender, System.EventArgs e)
		{
			DataTable Table;
			string Path, NomFichier;
			string WksOut = PathApplication + ConfigurationSettings.AppSettings.Get("WksOut");


			string gsSign = "signdata";
			string gsSignRef = "signref";
			string gsChemin_intrt = "chemintrt";
			string gsStatut = "statut";
			string gsFiness = "FINESS";
			string gsPeriode = "periode";
			string gsAnnee = "annee";
			string gsSsr = "ssr";
			string gsLongSej = "longsej";
			string gsPsy = "psy";	
			string gsTypEtab = "typetab";

			string _gsSign;
			string _gsSignRef;
			string _gsChemin_intrt;
			string _gsFiness;
			string _gsPeriode;
			string _gsAnnee;
			string _gsStatut;

			// Unlike Module A processing, flags are exported as "1" or "0" strings; they default
			// to "0" unless the stored value equals "TRUE" ignoring case.
			string _gsSSR = "0";
			string _gsLongSej = "0";
			string _gsPsy = "0";

			try
			{
				// Récupère les RSS candidats
				Table = oTrt.Recup_RSS_Candidat(PathApplication);
				
				// Choix Path+NomFichier
				saveFileDialog1.InitialDirectory = ".";
				saveFileDialog1.Filter = "Fichier compressé (*.zip)|*.zip|Tous les fichiers (*.*)|*.*";
				saveFileDialog1.AddExtension = true;
				saveFileDialog1.CheckPathExists = true;
				saveFileDialog1.FileName = "SecRssCand.zip";
				saveFileDialog1.Title = "Enregistrement du fichier candidat au tirage au sort : ";
		
				if(DialogResult.OK == saveFileDialog1.ShowDialog())
				{
					Path = System.IO.Path.GetFullPath(saveFileDialog1.FileName);
					NomFichier = System.IO.Path.GetFileName(Path);
					Path = System.IO.Path.GetDirectoryName(Path);
					// Saving inside the application directory tree is refused through
					// isThePathCorrect; the thrown message is shown by the catch below.
					if(!oTrt.isThePathCorrect( Path, PathApplication) )
					{throw new Exception("Vous ne pouvez pas enregistrer le fichier dans ce répertoire ou ses sous-répertoires");}
					// The file name is forced while the chosen folder is kept: choosing
					// C:\X\foo.zip saves to C:\X\SecRssCand.zip.
					if(NomFichier != "SecRssCand.zip")
					{
						MessageBox.Show("Ce nom de fichier n'est pas valide. Le fichier sera enregistré dans " + Path +"\\SecRssCand.zip");
						saveFileDialog1.FileName = System.IO.Path.Combine(Path, "SecRssCand.zip");
					}

					_gsSign = oTrt.RechBDDParamByNom(PathApplication, gsSign);
					_gsSignRef = oTrt.RechBDDParamByNom(PathApplication, gsSignRef);
					_gsChemin_intrt = oTrt.RechBDDParamByNom(PathApplication, gsChemin_intrt);
					_gsFiness = oTrt.RechBDDParamByNom(PathApplication, gsFiness);
					_gsPeriode = oTrt.RechBDDParamByNom(PathApplication, gsPeriode);
					_gsAnnee = oTrt.RechBDDParamByNom(PathApplication, gsAnnee);
					_gsStatut = oTrt.RechBDDParamByNom(PathApplication, gsStatut);
					if(oTrt.RechBDDParamByNom(PathApplication, gsSsr).ToUpper() == "TRUE"){_gsSSR = "1";}
					if(oTrt.RechBDDParamByNom(PathApplication, gsLongSej).ToUpper() == "TRUE"){_gsLongSej = "1";}
					if(oTrt.RechBDDParamByNom(PathApplication, gsPsy).ToUpper() == "TRUE"){_gsPsy = "1";}
					string _gsTypEtab = oTrt.RechBDDParamByNom(PathApplication, gsTypEtab);

					// Exporter fichier candidat
					oTrt.Export_RSS_Candidat(PathApplication, Table, saveFileDialog1.FileName, _gsSign, _gsStatut
						, _gsPeriode, _gsAnnee);
					// Création fichier Config
					oTrt.CreerFicConfig(PathApplication, _gsFiness, _gsPeriode, _gsAnnee, _gsStatut, _gsTypEtab, _gsSSR
						, _gsLongSej, _gsPsy, _gsSign, _gsSignRef, _gsChemin_intrt, StrFe);
					// Supprimer repertoire out
					oTrt.DeleteFolder(WksOut);
						
					MessageBox.Show("Exportation terminée","Information",MessageBoxButtons.OK,MessageBoxIcon.Information );
				}
			}
			catch (Exception Err)
			{MessageBox.Show(Err.GetBaseException().Message);}
		}
		#endregion

		/// <summary>
		/// Imports a returned archive: its signature is checked, its parameters are unpacked into
		/// ArrayParam, and the matching config and sheet are loaded into the database before the
		/// RSS search runs.
		/// </summary>
		private void btnRechModB_Click(object sender, System.EventArgs e)
		{
			string bd = PathApplication + ConfigurationSettings.AppSettings.Get("bd");
			string prov = "provider = Microsoft.Jet.OLEDB.4.0;Data Source=" + bd;
			string WksDir = PathApplication + ConfigurationSettings.AppSettings.Get("WksDir");
			string Swg = PathApplication + ConfigurationSettings.AppSettings.Get("Swg");

			openFileDialog1.InitialDirectory = ".";
			openFileDialog1.AddExtension = true;
			openFileDialog1.CheckPathExists = true;
			openFileDialog1.Filter = "Fichier compressé (*.zip)|*.zip|Tous les fichiers (*.*)|*.*";
			openFileDialog1.Title = "Importation d'un fichier de requêtes DATIM";
			
			if(DialogResult.OK == openFileDialog1.ShowDialog())
			{
				try
				{
					lblFicCtlTAS.Text = openFileDialog1.FileName;
					oTrt.VérifSignPd(PathApplication, lblFicCtlTAS.Text, WksDir);
					oTrt.RecupParamRssDef(PathApplication, WksDir);

					// Values are read by fixed row position in ArrayParam, not by name, so they
					// depend on the row order produced by RecupParamRssDef.
					string sTrimestre = oTrt.ArrayParam[0, 1];
					string sAnnee = oTrt.ArrayParam[1, 1];
					string sStatut = oTrt.ArrayParam[2, 1];
					string sSignData = oTrt.ArrayParam[4, 1];
					oTrt.RechFicCfg(sAnnee, sTrimestre, sSignData, Swg);
					oTrt.ImportFeToBd(prov, PathApplication);

					// Read after RechFicCfg and ImportFeToBd have run, so it reflects ArrayParam
					// as it stands at this point.
					string gsFiness = oTrt.ArrayParam[0, 1];
					_PathAno = RechDossierSwg(PathApplication, sStatut);
					oTrt.RechercheRSSToBDD(PathApplication, gsFiness, sTrimestre, sAnnee, sStatut, sSignData, PathAno);

					// Affiche infos Fichier en cours
					AfficheParam(oTrt.ArrayParam);
					// Supprimer repertoire out
					oTrt.DeleteFolder(WksDir);
					MessageBox.Show("Importation terminée","Information",MessageBoxButtons.OK,MessageBoxIcon.Information );
				}
				catch(Exception Ex)
				{
					MessageBox.Show(Ex.GetBaseException().Message);
				}
			}
		}

		#region Module B : traitements

		/// <summary>
		/// Uses the path still in lblFicCtlTAS without checking it; a cleared box passes an empty
		/// string to ImportRSSDef.
		/// </summary>
		private void btnTrtModB_Click(object sender, System.EventArgs e)
		{
			// Fixed column positions handed to RechercheRSS to locate the RSS number and line
			// number in the imported definitive file.
			int iColNumRSSInDef = 9;
			int iColNumLigRSSInDef = 2;


			try
			{
				// Electionner fichier candidat au tirage au sort
				oTrt.ImportRSSDef(PathApplication, lblFicCtlTAS.Text);
				// Récupération des RSS sélectionnées pour le contrôle
				oTrt.RechercheRSS(PathApplication, iColNumRSSInDef, iColNumLigRSSInDef);
				MessageBox.Show("Traitement terminé","Information",MessageBoxButtons.OK,MessageBoxIcon.Information );
			}
			catch(Exception Ex)
			{
				MessageBox.Show(Ex.GetBaseException().Message);
			}
		}

		#region Module B : exportation

		private void btnExportModB_Click(object sender, System.EventArgs e)
		{
			// Passed unchanged as the first argument of lance_dllCreer_ficsec.
			string sSecurDll = "SECUR_DLL_KEY_PLACEHOLDER";
			string NomFicADChiff = PathApplication + ConfigurationSettings.AppSettings.Get("RSSCtl");
			string WksIn = PathApplication + ConfigurationSettings.AppSettings.Get("WksIn");
			string WksOut = PathApplication + ConfigurationSettings.AppSettings.Get("WksOut");
			// Runs before the try, so a failure in RecupFicZip is reported by the ThreadException
			// handler in Main rather than by the catch below.
			string OutFile = oTrt.RecupFicZip(PathApplication, "in", "*.ium.txt", WksIn );
			string Path = "";
			LEDDA2.Fichiers.CFichier fichier = new CFichierText();

			try
			{ 
				if(!fichier.Exist(NomFicADChiff))
				{
					throw new ArgumentException("Fichier introuvable",NomFicADChiff);	
				}

				// Choix Path+NomFichier : SecRssCtl.zip
				saveFileDialog1.InitialDirectory = ".";
				saveFileDialog1.Filter = "Fichier compressé (*.zip)|*.zip|Tous les fichiers (*.*)|*.*";
				saveFileDialog1.AddExtension = true;
				saveFileDialog1.CheckPathExists = true;
				saveFileDialog1.FileName = "SecRssCtl.zip";
				saveFileDialog1.Title = "Enregistrement du fichier destiné à l'outil de gestion de contrôle : ";
				// The found file is renamed to ium.txt in its own folder before the save dialog,
				// so the rename stays in effect even if the user cancels.
				string IumFile = System.IO.Path.GetDirectoryName(OutFile) + @"\ium.txt";
				oTrt.Renommer(OutFile, IumFile);

				if(DialogResult.OK == saveFileDialog1.ShowDialog())
				{
					Path = System.IO.Path.GetFullPath(saveFileDialog1.FileName);
					string NomFichier = System.IO.Path.GetFileName(Path);
					Path = System.IO.Path.GetDirectoryName(Path);
					// Unlike the Module A export, a refused folder just shows a warning and
					// returns without throwing.
					if(!oTrt.isThePathCorrect( Path, PathApplication) )
					{
						MessageBox.Show("Vous ne pouvez pas enregistrer le fichier dans ce répertoire ou ses sous-répertoires","Avertissement",MessageBoxButtons.OK,MessageBoxIcon.Warning);
						return;
					}
					if(NomFichier != "SecRssCtl.zip")
					{
						MessageBox.Show("Ce nom de fichier n'est pas valide. Le fichier sera enregistré dans " + Path +"\\SecRssCtl.zip","Avertissement",MessageBoxButtons.OK,MessageBoxIcon.Warning);
						saveFileDialog1.FileName = System.IO.Path.Combine(Path, "SecRssCtl.zip");
					}

					// Utilisation fonction externe
					ExtractDatim.DllSecur idllSecur = new DllSecur();
					// The output archive path comes first, then the two input files joined by a
					// newline; on a false return ErrMess is shown and WksIn and WksOut are left in
					// place.
					if(!idllSecur.lance_dllCreer_ficsec(sSecurDll,  saveFileDialog1.FileName, NomFicADChiff + "\n" + IumFile))
					{
						MessageBox.Show(idllSecur.ErrMess ,"Avertissement",MessageBoxButtons.OK,MessageBoxIcon.Warning);
						// Cela signifie qu'il a eu une erreur pendant le chargement
						return; // On quitte la procédure.  Il faudra resélectionner le fichier lors du prochain chargement
					}
					//Supprimer Wksfile
					oTrt.DeleteFolder(WksIn);
					//Supprimer Wksout
					oTrt.DeleteFolder(WksOut);
					// Restores the window and repaints it before the completion message.
					this.WindowState=FormWindowState.Normal;
					this.Refresh();
					MessageBox.Show("Exportation du fichier à contrôler terminée","Information",MessageBoxButtons.OK,MessageBoxIcon.Information );
				}
			}
			catch(Exception Ex)
			{
				MessageBox.Show(Ex.GetBaseException().Message);
			}
			
		}
		#endregion

		#endregion

		private void btnQuitter_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}

		/// <summary>
		/// Afficher les valeurs d'un tableau à 2 entrées.
		/// </summary>
		/// <param name="sArray">Tableau à 2 entrées.
		///     sArray[x, 0] : paramètre
		///     sArray[x, 1] : valeur du paramètre
		/// L'ordre des paramètres dans le tableau n'a pas d'importance.
		/// </param>
		public void AfficheParam(string[,] sArray)
		{
			// Matches rows by parameter name, so order does not matter; unknown names are ignored,
			// a repeated name keeps its last value, and a name missing from this call keeps the
			// value from an earlier call.
			for (int i = 0; i < sArray.GetLength(0); i++)
			{
				switch (sArray[i, 0])
				{
					case "annee":
						_apAnnee = sArray[i, 1];
						break;
					case "periode":
						_apTrimestre = sArray[i, 1];
						break;
					case "FINESS":
						_apFiness = sArray[i, 1];
						break;
					case "statut":
						_apStatut = sArray[i, 1];
						break;
					case "typetab":
						_apTypEtab = sArray[i, 1];
						break;
					case "ssr":
						_apSsr = sArray[i, 1];
						break;
					case "longsej":
						_apLongSej = sArray[i, 1];
						break;
					case "psy":
						_apPsy = sArray[i, 1];
						break;
					case "signref":
						_apSignRef = sArray[i, 1];
						break;
				}
			}
			StringBuilder ValeurParam = new StringBuilder();
			// Construction chaine infos :   idem lost_chaine_Rss
			if ((apTrimestre != "") && (apAnnee != ""))
			{ValeurParam.Append(apTrimestre + "e trimestre " + apAnnee);}
			if (apFiness != "")
			{
				// Construction chaine FINESS :   idem lost_chaine_Rss
				ValeurParam.Append(" FINESS " + apFiness );
			}
			// Construction chaine  statut+activité :   idem lost_chaine_Rss
			// Si certains éléments manquent, on les décode au moins
			oTrt.ServiceDeCodeToVal(apSsr, apPsy, apLongSej);
			if (apSignRef != "")
			{ 
				// Construction chaine  SignRef :   idem lost_chaine_Rss
				ValeurParam.Append(" Signature de référence : "+ apSignRef );
			}
			ValeurParam.Append(oTrt.InfosAffichageParam());
			lblParam.Text = ValeurParam.ToString();
		}

		/// <summary>
		/// Rechercher le dossier "sauvegarde" de l'application anonymisation.
		/// </summary>
		/// <exception cref="System.ArgumentException">
		/// Retournée si la valeur du statut est différente de 1 ou 2.
		/// </exception> 
		/// <param name="sPathApp">Le répertoire de l'application.</param>
		/// <param name="sStatut">1 ou 2</param>
		/// <returns>Le chemin du dossier "sauvegarde".</returns>
		public string RechDossierSwg(string sPathApp, string sStatut)
		{
			string sParamName ="";
			string sAppName = "";
			string sLienAppSwg = "";

			// Any statut other than "1" or "2" throws, with the bad value given as the parameter
			// name of the ArgumentException.
			switch (sStatut)
			{
				case "1" :
					sParamName = "RepGENRSA";
					sAppName = "GENRSA";
					sLienAppSwg = @"\WGENRSA.exe";
					break;
				case "2" :
					sParamName = "RepAGRAF";
					sAppName = "AGRAF";
					sLienAppSwg = @"\AGRAF.exe";
					break;
				default  :
					throw new ArgumentException("Le Statut de l'établissement est incorrect.", sStatut);
			}

			String sStr = oTrt.RechBDDParamByNom(sPathApp, sParamName);
			System.IO.FileInfo ficAppSwg = new System.IO.FileInfo(sStr + sLienAppSwg);

			if (!ficAppSwg.Exists) 
			{
				MessageBox.Show("L'application " + sAppName + " ne se trouve pas dans le répertoire par défaut. Veuillez indiquer son emplacement.","Avertissement",MessageBoxButtons.OK,MessageBoxIcon.Warning );
				folderBrowserDialog1.ShowNewFolderButton = false;
				if (DialogResult.OK == folderBrowserDialog1.ShowDialog())
				{
					sStr = folderBrowserDialog1.SelectedPath;

					// The chosen folder is stored before the executable check, so a wrong folder
					// is still saved even though the check below then throws.
					oTrt.CopieDataToBDD(sPathApp, sParamName, sStr);

					ficAppSwg = new System.IO.FileInfo(sStr + sLienAppSwg);
					if (!ficAppSwg.Exists) 
					{
						throw new Exception("L'application " + sAppName + " ne se trouve pas dans ce répertoire. Importation annulée.");
					}
				}
				else
				{
					throw new Exception("L'emplacement de l'application " + sAppName + " n'a pas été indiqué. Importation annulée.");
				}
			}
			// A stored folder C:\G with statut "1" is checked for C:\G\WGENRSA.exe and returns
			// C:\G\sauvegarde\.
			return (sStr += @"\sauvegarde\");

		}
		/// <summary>
		/// Same statut mapping as RechDossierSwg, but it always prompts without checking the stored
		/// folder first, returns nothing, and does nothing if the dialog is cancelled.
		/// </summary>
		public void EnrDossierSwg(string sPathApp, string sStatut)
		{
			string sParamName ="";
			string sAppName = "";
			string sLienAppSwg = "";

			switch (sStatut)
			{
				case "1" :
					sParamName = "RepGENRSA";
					sAppName = "GENRSA";
					sLienAppSwg = @"\WGENRSA.exe";
					break;
				case "2" :
					sParamName = "RepAGRAF";
					sAppName = "AGRAF";
					sLienAppSwg = @"\AGRAF.exe";
					break;
				default  :
					throw new ArgumentException("Le Statut de l'établissement est incorrect.", sStatut);
			}

			MessageBox.Show("L'application " + sAppName + " ne se trouve pas dans le répertoire par défaut. Veuillez indiquer son emplacement.","Avertissement",MessageBoxButtons.OK,MessageBoxIcon.Warning );
			folderBrowserDialog1.ShowNewFolderButton = false;
			if (DialogResult.OK == folderBrowserDialog1.ShowDialog())
			{
				String sStr = folderBrowserDialog1.SelectedPath;

				oTrt.CopieDataToBDD(sPathApp, sParamName, sStr);

				System.IO.FileInfo ficAppSwg = new System.IO.FileInfo(sStr + sLienAppSwg);
				if (!ficAppSwg.Exists) 
				{
					throw new Exception("L'application " + sAppName + " ne se trouve pas dans ce répertoire. Importation annulée.");
				}
			}
		}
		private void btnListNumRSS_Click(object sender, System.EventArgs e)
		{
			// A backslash is inserted after the fmt setting here, while the Module A report
			// concatenates its file name directly onto it.
			string sOutputFileNameXml = PathApplication + ConfigurationSettings.AppSettings.Get("fmt") + @"\Rapport_moduleB.xml";
			string sxslFileName = PathApplication + ConfigurationSettings.AppSettings.Get("fmt") + @"\Rapport_moduleB.xsl";

			try
			{
				DataTable ParamTable;
				DataTable dt_InfosFicCtlModB = oTrt.Recup_Fic_Ctl_Aff(PathApplication);

				ParamTable = oTrt.ParamToTable();
				
				// The report takes the parameter table first and the data table second;
				// CreaFicDatatableToXml receives them in that order with the XSL path.
				DataTable[] dt_datatableArr = new DataTable[2];
				dt_datatableArr[0] = ParamTable;
				dt_datatableArr[1] = dt_InfosFicCtlModB;

				oTrt.CreaFicDatatableToXml(dt_datatableArr, sOutputFileNameXml, sxslFileName);
				if (File.Exists(sOutputFileNameXml))
				{
					// On Unix the path is converted to forward slashes and opened with xdg-open;
					// elsewhere the file is opened through the shell. The handler blocks the
					// window until the started process exits.
					using (Process Proc = Environment.OSVersion.Platform == PlatformID.Unix ? Process.Start("xdg-open", sOutputFileNameXml.Replace('\\', '/')) : System.Diagnostics.Process.Start(sOutputFileNameXml))
					{
						// Process.Start can return null when no new process is started, in which
						// case nothing is awaited.
						if (Proc != null)
						{
							Proc.WaitForExit();
						}
					}
				}
			}
			catch
			{
				// Every failure, including a missing XSL file or viewer, ends in this single
				// generic message.
				MessageBox.Show("Impossible de créer la liste des numéros RSS à contrôler", "Avertissement",MessageBoxButtons.OK,MessageBoxIcon.Warning );
			}
		}

		private void menu_Click(object sender, System.EventArgs e)
		{
			// ChSauv is a separate dialog; it is disposed in finally whether ShowDialog succeeds
			// or throws.
			LEDDA2.ChSauv fmch = new LEDDA2.ChSauv();
			try
			{
				if(fmch.ShowDialog(this) == DialogResult.OK)
					fmch.Close();
			}
			catch(Exception Ex)
			{
				MessageBox.Show(Ex.Message, "Avertissement",MessageBoxButtons.OK ,MessageBoxIcon.Warning);
			}
			finally
			{
				fmch.Dispose();
			}
		}

		/// <summary>
		/// Shows the configured version in the title and reloads the last sheet whose path is
		/// stored in the database. ChargerFe is not wrapped here, so a failing reload goes to the
		/// ThreadException handler.
		/// </summary>
		private void LEDDAForm_Load(object sender, System.EventArgs e)
		{
			// Version
			this.Text = Application.ProductName +" "+ ConfigurationSettings.AppSettings.Get ("version");
			// Adresse bd accès
			String bd = PathApplication + ConfigurationSettings.AppSettings.Get("bd");
			String prov = "provider = Microsoft.Jet.OLEDB.4.0;Data Source=" + bd;
			string sPath = oTrt.FePath(prov);
			 
			if (File.Exists(sPath)) 
			{
				lblFicDatim.Text = sPath;
				ChargerFe(sPath);
			} 
		}

		/// <summary>
		/// Clears only the displayed path and parameter text; the ap* fields and ArrayParam keep
		/// their values.
		/// </summary>
		private void btnClrModA_Click(object sender, System.EventArgs e)
		{
			lblFicDatim.Text = string.Empty;
			lblParam.Text = String.Empty;
		}

		private void btnClrModB_Click(object sender, System.EventArgs e)
		{
			lblFicCtlTAS.Text = String.Empty;
		}

		private void btnAfficherEffectif_Click(object sender, System.EventArgs e)
		{
			// The fmt setting must end with a separator for these paths to land inside its folder,
			// since no separator is added.
			string sOutputFileNameXml = PathApplication + ConfigurationSettings.AppSettings.Get("fmt") + "Rapport_moduleA.xml";
			string sxslFileName = PathApplication + ConfigurationSettings.AppSettings.Get("fmt") + "Rapport_moduleA.xsl";
			DataTable ParamTable;
			try
			{
				// Also called at the end of Module A processing; here its returned table becomes
				// the report's data section.
				DataTable dt_InfosDatimModA = oTrt.RecupInfosDatim(PathApplication);

				ParamTable = oTrt.ParamToTable();
				
				DataTable[] dt_datatableArr = new DataTable[2];
				dt_datatableArr[0] = ParamTable;
				dt_datatableArr[1] = dt_InfosDatimModA;

				oTrt.CreaFicDatatableToXml(dt_datatableArr, sOutputFileNameXml, sxslFileName);
				if (File.Exists(sOutputFileNameXml))
				{
					using (Process Proc = Environment.OSVersion.Platform == PlatformID.Unix ? Process.Start("xdg-open", sOutputFileNameXml.Replace('\\', '/')) : System.Diagnostics.Process.Start(sOutputFileNameXml))
					{
						if (Proc != null)
						{
							Proc.WaitForExit();
						}
					}
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show("Impossible d'afficher la liste des effectifs par activité : " + ex.Message,"Avertissement",MessageBoxButtons.OK,MessageBoxIcon.Warning );
			}
		}
	}
}
