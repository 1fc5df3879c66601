/*
 * Dialog that asks the user for the installation folder of the program chosen by the stored
 * "statut" parameter, then records that folder. The search button turns the status code fetched
 * through CTraitements into an OAppliGen, which supplies the program name for the prompt and the
 * executable file to look for. If that executable is in the chosen folder, the folder goes to
 * CopieDataToBDD under the key "Rep" plus the program name, and the dialog closes with OK.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using LEDDA2.Metier;
namespace LEDDA2
{
	public class ChSauv : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnClr;
		private System.Windows.Forms.TextBox lblFicDatim;
		private System.Windows.Forms.Button btnRech;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.FolderBrowserDialog fbdRepAppliANO;
		private System.ComponentModel.Container components = null;
		CTraitements oTrt;
		string _PathApplication;
		public ChSauv()
		{
			InitializeComponent();
			oTrt=new CTraitements(PathApplication);
		}
		/// <summary>
		/// Recomputed on every read from the running executable's path and cached in
		/// _PathApplication; it is the folder passed to every CTraitements call here.
		/// </summary>
		public string PathApplication
		{
			get
			{
				System.IO.FileInfo FI = new System.IO.FileInfo(System.Windows.Forms.Application.ExecutablePath);
				_PathApplication = FI.DirectoryName;
				return _PathApplication;
			}
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{   
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ChSauv));
			this.btnClr = new System.Windows.Forms.Button();
			this.lblFicDatim = new System.Windows.Forms.TextBox();
			this.btnRech = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.fbdRepAppliANO = new System.Windows.Forms.FolderBrowserDialog();
			this.SuspendLayout();
			// 
			// btnClr
			// 
			this.btnClr.Image = ((System.Drawing.Image)(resources.GetObject("btnClr.Image")));
			this.btnClr.Location = new System.Drawing.Point(648, 40);
			this.btnClr.Name = "btnClr";
			this.btnClr.Size = new System.Drawing.Size(24, 23);
			this.btnClr.TabIndex = 26;
			this.btnClr.Click += new System.EventHandler(this.btnClr_Click);
			// 
			// lblFicDatim
			// 
			this.lblFicDatim.BackColor = System.Drawing.Color.Lavender;
			this.lblFicDatim.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblFicDatim.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(192)));
			this.lblFicDatim.Location = new System.Drawing.Point(192, 40);
			this.lblFicDatim.Name = "lblFicDatim";
			this.lblFicDatim.ReadOnly = true;
			this.lblFicDatim.Size = new System.Drawing.Size(416, 23);
			this.lblFicDatim.TabIndex = 27;
			this.lblFicDatim.Text = "";
			// 
			// btnRech
			// 
			this.btnRech.Image = ((System.Drawing.Image)(resources.GetObject("btnRech.Image")));
			this.btnRech.Location = new System.Drawing.Point(616, 40);
			this.btnRech.Name = "btnRech";
			this.btnRech.Size = new System.Drawing.Size(24, 23);
			this.btnRech.TabIndex = 25;
			this.btnRech.Click += new System.EventHandler(this.btnRech_Click);
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(192)));
			this.label1.Location = new System.Drawing.Point(24, 40);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(176, 21);
			this.label1.TabIndex = 24;
			this.label1.Text = "Chemin de l\'éxécutable";
			// 
			// ChSauv
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.LightSteelBlue;
			this.ClientSize = new System.Drawing.Size(688, 110);
			this.Controls.Add(this.btnClr);
			this.Controls.Add(this.lblFicDatim);
			this.Controls.Add(this.btnRech);
			this.Controls.Add(this.label1);
			this.ForeColor = System.Drawing.Color.SteelBlue;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ChSauv";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "ChSauv";
			this.Load += new System.EventHandler(this.ChSauv_Load);
			this.ResumeLayout(false);
		}

		private void btnRech_Click(object sender, System.EventArgs e)
		{
			string sStatutDon = "statut";//Statut c'est le nom d'execution du programme
			string sStatutCode = oTrt.RechBDDParamByNom(PathApplication, sStatutDon);  // Recup du statut c'est à dire celui du chargement de datim
			OAppliGen oStat = new OAppliGen(sStatutCode);
			string RepAppliANO = string.Empty;
			this.fbdRepAppliANO.Description = "Veuillez indiquer le répertoire d'installation du logiciel "+oStat.sAppliANO;
			if(this.fbdRepAppliANO.ShowDialog()==DialogResult.OK)
			{
				RepAppliANO=this.fbdRepAppliANO.SelectedPath;
			}
			else
			{
				// Closing the folder prompt without a choice closes this dialog with Cancel.
				this.DialogResult=DialogResult.Cancel;
				return;
			}
			try
			{
				// Folder and file name are joined with a backslash, so for status "2" the test is
				// on the folder's AGRAF.exe.
				if(!System.IO.File.Exists(RepAppliANO+"\\"+oStat.sNomExe))
					throw new System.Exception("Le logiciel "+oStat.sAppliANO+" ne se trouve pas dans le dossier indiqué"+'\n');
				oTrt.CopieDataToBDD(PathApplication,"Rep"+oStat.sAppliANO,RepAppliANO);
				this.DialogResult=DialogResult.OK;
				return;
			}
			catch(System.Exception ex)
			{
				// Any failure, including a missing executable, is rethrown with the program name
				// prefixed, so the caller gets the exception rather than a dialog result.
				throw new System.Exception("Récupération du dossier d'installation du logiciel "+oStat.sAppliANO+" erronée."+'\n'+ex.Message);
				
			}
			this.DialogResult=DialogResult.Cancel;
		}

		private void btnClr_Click(object sender, System.EventArgs e)
		{
			this.lblFicDatim.Text="";
		}

		private void ChSauv_Load(object sender, System.EventArgs e)
		{
			this.StartPosition=FormStartPosition.CenterParent;
			// The form must be shown with an owner, since the owner's icon is read here.
			this.Icon=this.Owner.Icon;
			this.Text="Recherche du dossier d'installation du logiciel d'anonymisation";
		}
	}
}
