/*
 * Lets the user pick two certificates from the current user's "My" X.509 store: any certificate
 * for the SSL login, and only certificates that support digital signature for signing. The
 * constructor fills both combo boxes, preselects entries whose hash string equals the hashes
 * passed in, and reports problems through Main.AddError. On OK the selected items are stored in
 * fields that back the SSLCertificate and SignCertificate properties. Callers should therefore
 * read those properties only after the dialog closes with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using Microsoft.Web.Services2.Security.X509;

namespace CAWSClient
{
	/// <summary>
	/// Dialog umožňující výběr certifikátů.
	/// </summary>
	public class CertificateForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button cmdOK;
		private System.Windows.Forms.Button cmdCancel;
		private System.Windows.Forms.ComboBox cmbSSLCert;
		private System.Windows.Forms.ComboBox cmbSignCert;
		/// <summary>
		/// Assigned only in cmdOK_Click; the public certificate properties read it.
		/// </summary>
		private ViewCert m_SSLCert;
		private ViewCert m_SignCert;
		/// <summary>
		/// Hash string of the certificate to preselect. Null means there is no default, and then no
		/// not-found message is added.
		/// </summary>
		private string m_default_ssl;
		private string m_default_sign;
		private Main m_main;
		private System.Windows.Forms.Label lblHeader;
		private System.Windows.Forms.Label lblSSLCert;
		private System.Windows.Forms.Label lblSignCert;
		/// <summary>
		/// Designer
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param name="a_sign_hash">Implicitní certifikát</param>
		public CertificateForm(Main a_main, string a_ssl_hash, string a_sign_hash)
		{
			m_main = a_main;
			m_default_ssl = a_ssl_hash;
			m_default_sign = a_sign_hash;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Povolit Cancel i OK
			this.AcceptButton = cmdOK;
			// Enter and Escape then trigger the OK and Cancel handlers.
			this.CancelButton = cmdCancel;

			// Nahrani certifikatu do comboboxu

			// Pozice implicitniho certifikatu v ComboBoxech
			int ssl_def = -1;
			// Index of the default inside its own combo box, or -1 until a hash match is seen. A
			// later match overwrites an earlier one.
			int sign_def = -1;

			int ssl_count = 0;
			int sign_count = 0;

			X509CertificateStore store = X509CertificateStore.CurrentUserStore("My");
			
			// If the store cannot be opened, the constructor stops here. Both lists stay empty,
			// and the count and default checks below are skipped.
			if (!store.OpenRead())
			{
				m_main.AddError(Main.SP.GetString("100005"));
				return;
			}

			// projdi certifikaty
			foreach(X509Certificate cert in store.Certificates)
			{
				// Do kolekce certifikatu pro podepisovani zarat jen takove, ktere podepisovat umi
				if (cert.SupportsDigitalSignature)
				{
					// The signing list is a subset, so its index comes from its own Items.Count.
					// With three certificates where the first and third can sign, a default
					// matching the third gives sign_def 1, while the SSL list holds it at 2.
					cmbSignCert.Items.Add(new ViewCert(cert));
					sign_count++;
					// pokud je to implicitni certifikat, ulozit si ho
					if (cert.GetCertHashString().Equals(m_default_sign))
						sign_def = (cmbSignCert.Items.Count - 1);
				}
				// Vsechny certifikaty pro prihlaseni
				cmbSSLCert.Items.Add(new ViewCert(cert));
				// Every certificate is added here, so ssl_count equals the SSL combo's item count.
				ssl_count++;
				// pokud je to implicitni certifikat, ulozit si ho
				if (cert.GetCertHashString().Equals(m_default_ssl))
					ssl_def = (cmbSSLCert.Items.Count - 1);
			}

			// Zavrit store 
			store.Close();

			// nenahrali se zadne certifikaty
			if (ssl_count == 0)
				m_main.AddError("No SSL certificate installed.");
			if (sign_count == 0)
				m_main.AddError("No signature certificate installed.");

			// Pokud se nenasel implicitni certifikat tak napis jeho nazev
			if ((m_default_ssl != null) && ssl_def == -1)
				m_main.AddError(Main.SP.GetString("100028") + Registry.GetConfigField("SSL_CERT_NAME"));
			// A default that was given but matched nothing is reported with its configured name,
			// then replaced by index 0 below.
			if ((m_default_sign != null) && sign_def == -1)
				m_main.AddError(Main.SP.GetString("100029") + Registry.GetConfigField("SIGN_CERT_NAME"));

			// Pokus se nasel implicitni certifikat tak nastav vychozi pozici, pokud ne vyber 1. cert v comboboxu
			if (ssl_def == -1)
				ssl_def = 0;
			if (sign_def == -1)
				sign_def = 0;
			// pokud se nejake certifikaty podarilo nacist tak je zobraz
			if (cmbSSLCert.Items.Count > 0)
				this.cmbSSLCert.SelectedIndex = ssl_def;
			// Setting SelectedIndex 0 on an empty list would throw, hence the Items.Count guard.
			if (cmbSignCert.Items.Count > 0)
				this.cmbSignCert.SelectedIndex = sign_def;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.cmbSSLCert = new System.Windows.Forms.ComboBox();
			this.cmdOK = new System.Windows.Forms.Button();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.cmbSignCert = new System.Windows.Forms.ComboBox();
			this.lblHeader = new System.Windows.Forms.Label();
			this.lblSSLCert = new System.Windows.Forms.Label();
			this.lblSignCert = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// cmbSSLCert
			// 
			this.cmbSSLCert.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbSSLCert.Location = new System.Drawing.Point(8, 72);
			this.cmbSSLCert.Name = "cmbSSLCert";
			this.cmbSSLCert.Size = new System.Drawing.Size(272, 21);
			this.cmbSSLCert.TabIndex = 0;
			// 
			// cmdOK
			// 
			this.cmdOK.Location = new System.Drawing.Point(32, 176);
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.TabIndex = 2;
			this.cmdOK.Text = "OK";
			this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
			// 
			// cmdCancel
			// 
			this.cmdCancel.Location = new System.Drawing.Point(176, 176);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.TabIndex = 3;
			this.cmdCancel.Text = "Cancel";
			this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
			// 
			//cmbSignCert
			// 
			this.cmbSignCert.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbSignCert.ItemHeight = 13;
			this.cmbSignCert.Location = new System.Drawing.Point(8, 128);
			this.cmbSignCert.Name = "cmbSignCert";
			this.cmbSignCert.Size = new System.Drawing.Size(272, 21);
			this.cmbSignCert.TabIndex = 1;
			//
			//lblHeader
			//
			this.lblHeader.Location = new System.Drawing.Point(8, 8);
			this.lblHeader.Name = "lblHeader";
			this.lblHeader.Size = new System.Drawing.Size(280, 48);
			this.lblHeader.TabIndex = 4;
			this.lblHeader.Text = "Pro spojení se serverem je třeba použít přihlašovací a podpisový certifikát. Vyberte prosím tyto certifikáty.";
			//
			//lblSSLCert
			//
			this.lblSSLCert.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.lblSSLCert.Location = new System.Drawing.Point(8, 56);
			this.lblSSLCert.Name = "lblSSLCert";
			this.lblSSLCert.Size = new System.Drawing.Size(264, 16);
			this.lblSSLCert.TabIndex = 5;
			this.lblSSLCert.Text = "Přihlašovací certifikát";
			//
			//lblSignCert
			//
			this.lblSignCert.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.lblSignCert.Location = new System.Drawing.Point(8, 104);
			this.lblSignCert.Name = "lblSignCert";
			this.lblSignCert.Size = new System.Drawing.Size(264, 16);
			this.lblSignCert.TabIndex = 6;
			this.lblSignCert.Text = "Podpisový certifikát";
			// 
			// CertificateForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 218);
			this.Controls.Add(lblSignCert);
			this.Controls.Add(lblSSLCert);
			this.Controls.Add(lblHeader);
			this.Controls.Add(cmdCancel);
			this.Controls.Add(cmdOK);
			this.Controls.Add(cmbSignCert);
			this.Controls.Add(cmbSSLCert);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "CertificateForm";
			this.Text = "Klientská aplikace - Výběr certifikátů";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.CertificateForm_Load);
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Inicializace textu formulare
		/// </summary>
		private void CertificateForm_Load(object sender, System.EventArgs e)
		{ 
			// nacteni Stringu dle zvoleneho jazyka
			m_initStrings();
		}
		/// <summary>
		/// Runs on Load, after the constructor, and replaces the Czech texts set in
		/// InitializeComponent with strings looked up by id.
		/// </summary>
		private void m_initStrings()
		{

			// Prebere stringy
			this.Text = Main.SP.GetString("100006");
			this.lblHeader.Text = Main.SP.GetString("100007");
			this.lblSSLCert.Text = Main.SP.GetString("100008");
			this.lblSignCert.Text = Main.SP.GetString("100009");
			this.cmdOK.Text = Main.SP.GetString("100010");
			this.cmdCancel.Text = Main.SP.GetString("100011");


		}
		/// <summary>
		/// "OK"
		/// </summary>
		private void cmdOK_Click(object sender, System.EventArgs e)
		{
			// The current selections are copied here because only these fields back the public
			// properties.
			this.m_SSLCert = (ViewCert)cmbSSLCert.SelectedItem;
			this.m_SignCert = (ViewCert)cmbSignCert.SelectedItem;
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		/// <summary>
		/// "Cancel"
		/// </summary>
		private void cmdCancel_Click(object sender, System.EventArgs e)
		{
			// The certificate fields stay unassigned on Cancel.
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		/// <summary>
		/// Vrati prvni (prihlasovaci) certifikat
		/// </summary>
		public X509Certificate SSLCertificate { get { return m_SSLCert.GetCert(); } }

		/// <summary>
		///  Vrati druhy, podepisovaci certifikat
		/// </summary>
		public X509Certificate SignCertificate { get { return m_SignCert.GetCert(); } }

	}
}
