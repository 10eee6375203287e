/*
 * Runs report commands sent by another process. When the registered window message arrives,
 * FormMain reads XML command text from a named memory-mapped file. QCrCommand parses that text
 * into a name and a parameter table, and one QCrDispatcher executes the command while filling a
 * QCrResult. The reply XML goes back through the same mapping before the message returns, and when
 * execution returns false the form closes. FormViewer shows a report in a viewer control loaded by
 * reflection, and when it closes it writes its final size and window state into the QCrResult it
 * was given.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Xml;
using System.Reflection;

namespace Q2CrNet
{
	public class FormMain : Form
	{
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern UInt32 RegisterWindowMessage(String lpString);

		/// Required designer variable.
		private IContainer components = null;
		/// <summary>
		/// These names identify the mapping and the message, so the process that sends commands
		/// must use the same strings.
		/// </summary>
		private const string S_FILEMAPPING_NAME = "Q2CrystalFileMappingName";
        private const string S_MESSAGE_NAME = "Q2CrystalRegisteredMessage";

		private System.Windows.Forms.Label lblReport;
        private System.Windows.Forms.TextBox txtReport;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.Button btnGo;
        private System.Windows.Forms.Label lblStatus;

		public FormMain()
		{
			InitializeComponent();
            Status("");
		}

        protected override void WndProc(ref Message m)
        {
            // RegisterWindowMessage returns the same identifier for the same string, so this check
            // picks out the command message, and every other message goes to the base handler.
            if (m.Msg == RegisterWindowMessage(S_MESSAGE_NAME))
            {
                bool bRet = true;

                QCrCommand oCommand = new QCrCommand();
                QCrResult oResult = new QCrResult();

                String sXml = QMemMappedFile.GetContent(S_FILEMAPPING_NAME);
                // If parsing fails, the dispatcher is skipped but bRet stays true, so the parse
                // error in oResult is still written back and the form stays open.
                if (oCommand.ParseXml(sXml, oResult))
                {
                    Status(oCommand.Name);
                    bRet = m_oDispatcher.Execute(this, oCommand, oResult);
                }
                // The reply is written before a possible Close, so the sender can read the result
                // even when execution shuts the proxy down.
                QMemMappedFile.SetContent(S_FILEMAPPING_NAME, oResult.GetXml());

                if (!bRet)
                    Close();

                // The sender receives 1 when the dispatcher succeeded and 0 when it returned
                // false.
                m.Result = bRet ? (IntPtr)1 : (IntPtr)0;
            }
            else
                base.WndProc(ref m);
        }

        private void btnBrowse_Click(object sender, System.EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Crystal Reports (*.rpt)|*.rpt";
            dlg.Title = "Select a Crystal Report File";
            // The dialog opens on the path already typed in the box, and the box changes only when
            // the user confirms a file.
            dlg.FileName = txtReport.Text;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                String sReportPath = dlg.FileName;
                txtReport.Text = sReportPath;
                txtReport.Focus();
            }

        }

        /// <summary>
        /// One dispatcher instance serves both the message handler and the Go button.
        /// </summary>
        QCrDispatcher m_oDispatcher = new QCrDispatcher();

        /// <summary>
        /// Runs a fixed sequence of dispatcher calls against the typed report path, all sharing one
        /// QCrResult, and only when IsCR12 succeeds.
        /// </summary>
        private void btnGo_Click(object sender, System.EventArgs e)
        {
			EnableControls(false);

			Cursor curCursor = this.Cursor;
			this.Cursor = Cursors.WaitCursor;

            QCrResult oResult = new QCrResult();
            if (m_oDispatcher.IsCR12(oResult))
                {
                m_oDispatcher.OpenReport(txtReport.Text, oResult);

                if (m_oDispatcher.GetSelectionFormula(oResult))
                    {
                    // The formula read into the result under "Formula" is passed straight back to
                    // SetSelectionFormula unchanged.
                    String sFormula = oResult.GetNamedValue("Formula");
                    m_oDispatcher.SetSelectionFormula(sFormula, oResult);
                    }

                m_oDispatcher.GetParametersCount(oResult);
                m_oDispatcher.FindParameter("String", oResult);
                m_oDispatcher.SetParameterValue(0, "3", QCrDispatcher.QCrParameterType.Long, oResult);
                m_oDispatcher.SetParameterValue(1, "Abcd", QCrDispatcher.QCrParameterType.String, oResult);
                // The idea is to get parameter info before setting parameter value
                m_oDispatcher.GetParameterInfo(2, oResult);
                m_oDispatcher.SetParameterValue(2, "2012-04-15", QCrDispatcher.QCrParameterType.Date, oResult);
                m_oDispatcher.SetParameterValue(3, "07:32:56", QCrDispatcher.QCrParameterType.Time, oResult);
                m_oDispatcher.SetParameterValue(4, "2012-04-22T03:28:57", QCrDispatcher.QCrParameterType.DateTime, oResult);

                m_oDispatcher.GetLogonInfo(oResult);
                m_oDispatcher.SetLogonInfo("<logon-value-1>", "<logon-value-2>", "<logon-value-3>", oResult);
                m_oDispatcher.ExportToFile("PDF", "d:\\export.pdf", oResult);

                m_oDispatcher.Preview(
                    this,
                    "Sample Preview",
                    QCrSizeType.Default,
                    new Size(800, 600),
                    oResult);
                }

            EnableControls(true);
			// The cursor saved before the sequence is restored after the form is re-enabled.
			this.Cursor = curCursor;

        }

		private void EnableControls(bool a_bEnable)
		{
			// Disables the whole form rather than individual controls, so it takes no input while
			// the dispatcher works.
			Enabled = a_bEnable;
		}
        
        private void Status(String a_sText)
		{
			// An empty string shows "Waiting..." instead of a blank label, which is how the
			// constructor sets the initial text.
			if (a_sText.Length <= 0)
				lblStatus.Text = "Waiting...";
			else
                lblStatus.Text = a_sText;
		}

		/// Clean up any resources being used.
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(FormMain));
            this.lblReport = new System.Windows.Forms.Label();
            this.txtReport = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.btnGo = new System.Windows.Forms.Button();
            this.lblStatus = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblReport
            // 
            this.lblReport.AutoSize = true;
            this.lblReport.Location = new System.Drawing.Point(19, 22);
            this.lblReport.Name = "lblReport";
            this.lblReport.Size = new System.Drawing.Size(42, 13);
            this.lblReport.TabIndex = 0;
            this.lblReport.Text = "&Report:";
            this.lblReport.Visible = false;
            // 
            // txtReport
            // 
            this.txtReport.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtReport.Location = new System.Drawing.Point(67, 19);
            this.txtReport.Name = "txtReport";
			this.txtReport.Size = new System.Drawing.Size(177, 20);
            this.txtReport.TabIndex = 1;
		this.txtReport.Text = "D:\\Projects\\Q2Crys\\test12.rpt";
            this.txtReport.Visible = false;
            // 
            // btnBrowse
            // 
            this.btnBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBrowse.Location = new System.Drawing.Point(250, 17);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(26, 23);
            this.btnBrowse.TabIndex = 2;
            this.btnBrowse.Text = "...";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Visible = false;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // btnGo
            // 
            this.btnGo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnGo.Location = new System.Drawing.Point(133, 77);
            this.btnGo.Name = "btnGo";
            this.btnGo.Size = new System.Drawing.Size(143, 27);
            this.btnGo.TabIndex = 3;
            this.btnGo.Text = "&Go...";
            this.btnGo.UseVisualStyleBackColor = true;
            this.btnGo.Visible = false;
            this.btnGo.Click += new System.EventHandler(this.btnGo_Click);
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new System.Drawing.Point(19, 49);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(263, 19);
            this.lblStatus.TabIndex = 4;
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // FormMain
            // 
            this.AcceptButton = this.btnGo;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(294, 116);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.btnGo);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.txtReport);
            this.Controls.Add(this.lblReport);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(300, 140);
            this.Name = "FormMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Q2Crystal Proxy";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}

	public class FormViewer : Form
	{
        private QCrResult m_oResult;

		private System.ComponentModel.IContainer components;
        private Control crViewer; 

		/// <summary>
		/// Builds the viewer at run time, hands it the report document, then applies the title and
		/// the requested size mode; a_oResult is kept for the closing handler.
		/// </summary>
		public FormViewer(
            object a_oReportDocument,
            String a_sTitle,
            QCrSizeType a_eSize,
            Size a_oSize,
            QCrResult a_oResult
            )
		{
			InitializeComponent();

            // The viewer assembly is loaded by full name at run time, and Assembly.Load throws if
            // that exact assembly cannot be found.
            Assembly oAsm = Assembly.Load("CrystalDecisions.Windows.Forms, Version=12.0.2000.0, Culture=neutral, PublicKeyToken=692fbea5521e1304");
            Type oType = oAsm.GetType("CrystalDecisions.Windows.Forms.CrystalReportViewer");
            crViewer = (Control)Activator.CreateInstance(oType);

            // Properties are set through reflection because crViewer is typed only as Control, and
            // a missing property name makes GetProperty return null and the following SetValue
            // throw.
            PropertyInfo oProp = oType.GetProperty("ActiveViewIndex");
            oProp.SetValue(
                crViewer, -1, null);
            oProp = oType.GetProperty("BorderStyle");
            oProp.SetValue(
                crViewer, BorderStyle.FixedSingle, null);
            oProp = oType.GetProperty("ReportSource");
            oProp.SetValue(
                crViewer, a_oReportDocument, null);

            crViewer.Dock = System.Windows.Forms.DockStyle.Fill;
            crViewer.Location = new System.Drawing.Point(0, 0);
            crViewer.Name = "crViewer";
            this.Controls.Add(crViewer);
            // InitializeComponent has already added a filling placeholder Control, so BringToFront
            // keeps the loaded viewer on top of it.
            crViewer.BringToFront();

            m_oResult = a_oResult;

			Text = a_sTitle;
			// Normal, Maximized and Minimized apply a_oSize with that window state; Default
			// ignores a_oSize and uses 80% of the primary working area, so 1920x1040 gives
			// 1536x832; any other value keeps the designer size.
			switch(a_eSize)
			{
				default:
					break;
				case QCrSizeType.Normal:
					Size = a_oSize;
					WindowState = FormWindowState.Normal;
					break;
				case QCrSizeType.Maximized:
					Size = a_oSize;
					WindowState = FormWindowState.Maximized;
					break;
				case QCrSizeType.Minimized:
					Size = a_oSize;
					WindowState = FormWindowState.Minimized;
					break;
				case QCrSizeType.Default:
					Size = new Size(
						(int)(Screen.PrimaryScreen.WorkingArea.Size.Width * 0.8),
						(int)(Screen.PrimaryScreen.WorkingArea.Size.Height * 0.8)
						);
					WindowState = FormWindowState.Normal;
					break;
			}
		}

		private void frmViewer_Closing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// Width and Height are the outer form size, and Size holds the state's enum name, such
			// as "Maximized", for the caller to read.
			m_oResult.SetNamedValue("Width", this.Size.Width);
            m_oResult.SetNamedValue("Height", this.Size.Height);
			m_oResult.SetNamedValue("Size", this.WindowState.ToString());
		} 
		
		/// Clean up any resources being used.
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(FormViewer));
			this.crViewer = new Control();
            this.SuspendLayout();
            // 
            // crViewer
            // 
            this.crViewer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.crViewer.Location = new System.Drawing.Point(0, 0);
            this.crViewer.Name = "crViewer";
            this.crViewer.Size = new System.Drawing.Size(773, 635);
            this.crViewer.TabIndex = 0;
            // 
            // FormViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(773, 635);
            this.Controls.Add(this.crViewer);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormViewer";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Crystal Reports 2008 - Viewer";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmViewer_Closing);
            this.ResumeLayout(false);

		}
		#endregion
	}

    /// <summary>
    /// Holds one parsed command: its name and a table of string parameters keyed by parameter name.
    /// </summary>
    class QCrCommand
    {
        String m_sName;
        Hashtable m_hashParameters = new Hashtable();

        public QCrCommand()
        {
            m_sName = "";
        }
        public String Name { get{ return m_sName; } }

        public String GetParameterString(String a_sName)
        {
            // A missing name gives null from the Hashtable, which is turned into an exception
            // naming the parameter.
            String sRet = (String)m_hashParameters[a_sName];
            if (sRet == null)
                throw new Exception(String.Format("Cannot find parameter: {0}", a_sName));
            return sRet;
        }

        public int GetParameterInt(String a_sName)
        {
            String sValue = GetParameterString(a_sName);
            // For example "12" gives 12, while non-numeric text makes int.Parse throw
            // FormatException.
            int nValue = int.Parse(sValue);
            return nValue;
        }



        /// <summary>
        /// Uses only attribute position: the root's first attribute is the command name, and each
        /// child's first attribute is a parameter key, with its inner text as the value.
        /// </summary>
        public bool ParseXml(String a_sXml, QCrResult a_oResult)
        {
            bool bRet = false;
            // These defaults mean a failed parse reports the command "unknown" with value false.
            a_oResult.CommandName = "unknown";
            a_oResult.Value = false;
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, loading fetches no external DTDs or entities.
                doc.XmlResolver = null;
                doc.LoadXml(a_sXml);

                XmlNode node = doc.DocumentElement;

                // Get the command name
                m_sName = node.Attributes.Item(0).Value;
                a_oResult.CommandName = m_sName;

                // Get the command parameters
                if (node.HasChildNodes)
                {
                    foreach (XmlNode cnode in node.ChildNodes)
                    {
                        // Hashtable.Add throws ArgumentException on a repeated key, and because
                        // only XmlException is caught below, that exception leaves this method.
                        m_hashParameters.Add(cnode.Attributes.Item(0).Value, cnode.InnerText);
                    }
                }
                bRet = true;
            }
            catch (XmlException oException)
            {
                a_oResult.AddError(oException.Message);
                bRet = false;
            }
            return bRet;
        }
    }
}
