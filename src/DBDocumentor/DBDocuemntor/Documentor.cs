using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;

namespace DBDocumentor
{
	/// <summary>
	/// Single-window tool that writes every user table of one database, with its columns, into a
	/// Word document.
	/// </summary>
	public class Documentor : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnGenerate;
		private System.Windows.Forms.Label lblDatabase;
		private System.Windows.Forms.TextBox databaseName;
		private System.Windows.Forms.TextBox fileName;
		private System.Windows.Forms.Label lblFilename;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Label processing;
		/// <summary>
		/// Character offsets in the Word document that bound the header and column rows later
		/// converted into a table.
		/// </summary>
		private int nEndPos = 0;
		private int nStartPos = 0;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null; 

		public Documentor()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// The delays are in milliseconds, so each tip appears after one second and stays for
			// one second.
			ToolTip tlp = new ToolTip();		
			tlp.AutoPopDelay = 1000;
			tlp.InitialDelay=1000;
			tlp.ReshowDelay=1000;
			tlp.ShowAlways=true;
			tlp.SetToolTip(fileName, "File name i.e. c:\\emerald_prod.doc");
			tlp.SetToolTip(databaseName, "Database Name i.e. emerald_prod");
			tlp.SetToolTip(btnGenerate, "Click to generate the document");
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
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnGenerate = new System.Windows.Forms.Button();
			this.databaseName = new System.Windows.Forms.TextBox();
			this.lblDatabase = new System.Windows.Forms.Label();
			this.fileName = new System.Windows.Forms.TextBox();
			this.lblFilename = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.processing = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// btnGenerate
			// 
			this.btnGenerate.Location = new System.Drawing.Point(48, 128);
			this.btnGenerate.Name = "btnGenerate";
			this.btnGenerate.Size = new System.Drawing.Size(176, 23);
			this.btnGenerate.TabIndex = 2;
			this.btnGenerate.Text = "Generate Word Document";
			this.btnGenerate.Click += new System.EventHandler(this.btnGenerate_Click);
			// 
			// databaseName
			// 
			this.databaseName.Location = new System.Drawing.Point(120, 64);
			this.databaseName.Name = "databaseName";
			this.databaseName.Size = new System.Drawing.Size(160, 20);
			this.databaseName.TabIndex = 1;
			this.databaseName.Text = "";
			// 
			// lblDatabase
			// 
			this.lblDatabase.Location = new System.Drawing.Point(8, 64);
			this.lblDatabase.Name = "lblDatabase";
			this.lblDatabase.TabIndex = 2;
			this.lblDatabase.Text = "Database Name";
			// 
			// fileName
			// 
			this.fileName.Location = new System.Drawing.Point(120, 32);
			this.fileName.Name = "fileName";
			this.fileName.Size = new System.Drawing.Size(160, 20);
			this.fileName.TabIndex = 0;
			this.fileName.Text = "";
			// 
			// lblFilename
			// 
			this.lblFilename.Location = new System.Drawing.Point(8, 32);
			this.lblFilename.Name = "lblFilename";
			this.lblFilename.Size = new System.Drawing.Size(100, 16);
			this.lblFilename.TabIndex = 4;
			this.lblFilename.Text = "Path & Filename(doc)";
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(8, 200);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(272, 16);
			this.progressBar.TabIndex = 5;
			// 
			// processing
			// 
			this.processing.Location = new System.Drawing.Point(8, 176);
			this.processing.Name = "processing";
			this.processing.Size = new System.Drawing.Size(264, 16);
			this.processing.TabIndex = 6;
			this.processing.Text = "Processing";
			// 
			// Documentor
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 270);
			this.Controls.Add(this.processing);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.lblFilename);
			this.Controls.Add(this.fileName);
			this.Controls.Add(this.databaseName);
			this.Controls.Add(this.lblDatabase);
			this.Controls.Add(this.btnGenerate);
			this.Name = "Documentor";
			this.Text = "DB Documenter";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new Documentor());
		}

		/// <summary>
		/// Used to generate the Word document with the column, datatype, and field size.  Queries the server from the database information.
		/// </summary>
		private void btnGenerate_Click(object sender, System.EventArgs e)
		{
			Word._Application wordApp = null;
			Word._Document wordDoc = null;
			//Initialize ProgressBar
			progressBar.Minimum = 0;
			progressBar.Value = 0;
			// With a step of 1 and Maximum set to the table count, the bar is full once every
			// table has been written.
			progressBar.Step = 1;
			try
			{
				//Define string for filename and connection
				//to the SqlServer and convert text input to old non object types for file output.
				object filename = fileName.Text;
				// This is passed in the Visible position of Documents.Open.
				object f = false;
				// Type.Missing makes Word use its own default for each optional COM argument
				// passed by reference.
				object mType = Type.Missing;
				SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder("Integrated Security=SSPI;Server=dbserver.example;Persist Security Info=False");
				// Setting InitialCatalog through the builder keeps the typed name as a single
				// keyword value.
				csb.InitialCatalog = databaseName.Text;
				String dbConnection = csb.ConnectionString;
				//Establish new SQL connection
				SqlConnection myConnection = new SqlConnection(dbConnection);
				//Open SQL Connection
				myConnection.Open();
				//Define new Word application once the connection is open
				wordApp = new Word.Application();
				//Make Word Visible
				wordApp.Visible = true;
				wordApp.Activate();
				//Create Document
				wordDoc = wordApp.Documents.Add(ref mType, ref mType, ref mType, ref mType);
				//Save Document
				wordDoc.SaveAs(ref filename, ref mType, ref mType, ref mType, ref mType, ref mType, ref mType, ref mType, ref mType, ref mType, ref mType, ref mType, ref mType, ref mType, ref mType, ref mType);
				//Reopen the saved document
				wordDoc = wordApp.Documents.Open(ref filename, ref mType, ref mType, ref mType, ref mType, ref mType, ref mType, ref mType, ref mType, ref mType, ref mType, ref f, ref mType, ref mType, ref mType);
				//Activate Word Doc
				wordDoc.Activate();
				//Query for all user tables in the database
				SqlCommand myCommand = new SqlCommand("SELECT Name, ID FROM sysObjects WHERE sysObjects.Type = 'U'", myConnection);
				myCommand.CommandType = CommandType.Text;
				//Fill dataset to verify that we have records
				SqlDataAdapter myDA = new SqlDataAdapter(myCommand);
				DataSet myDS = new DataSet();
				// The table list lands in Tables[0]. If there are no rows, only the empty saved
				// document remains.
				myDA.Fill(myDS);
				//Set starting position of document for first paragraph
				nStartPos = wordApp.Selection.Start;
				//Set maximum value of the progress bar to the number of rows in the dataset
				progressBar.Maximum = myDS.Tables[0].Rows.Count;
				//If we have rows, iterate the dataset verifying the number of rows we have
				if (myDS.Tables[0].Rows.Count > 0)
				{
					for (int z=0; z < myDS.Tables[0].Rows.Count; z++)
					{
						DataRow dr = myDS.Tables[0].Rows[z];
						//A second query retrieves the field information for each user table in the database	  
						String sCommand = "SELECT sysColumns.Name AS ColumnName,sysTypes.name AS DataType, sysColumns.Length AS Length, sysColumns.Status AS Status FROM sysColumns, sysTypes WHERE sysColumns.id = @id AND sysColumns.usertype = sysTypes.usertype";
						SqlCommand myCommand2 = new SqlCommand(sCommand, myConnection);
						// DataRow column lookup ignores case, so "id" finds the ID column selected
						// above.
						myCommand2.Parameters.AddWithValue("@id", Convert.ToInt64(dr["id"]));
						myCommand.CommandType = CommandType.Text;
						//Datadapter to fill dataset
						SqlDataAdapter myDA2 = new SqlDataAdapter(myCommand2);
						DataSet myDS2 = new DataSet();
						myDA2.Fill(myDS2);
						//START TABLE NAME (Heading 1)
						//Set Selection font and width to bold.
						wordApp.Selection.Font.Bold = Convert.ToInt32(Word.WdConstants.wdToggle);
						//Place table name
						wordApp.Selection.TypeText((String)dr["Name"]);
						//Add a paragraph
						wordApp.Selection.TypeParagraph();
						//Set Selection font and width to bold.
						wordApp.Selection.Font.Bold = Convert.ToInt32(Word.WdConstants.wdToggle);
						//Output status back to form
						processing.Text = "Processing " + (String)dr["Name"] + "...";
						//Set Starting Position for HEADING 2 (Creation of table of column names, datatype, and size of field)
						nStartPos = wordApp.Selection.Start;
						//Set Selection font and width to bold.
						wordApp.Selection.Font.Bold = Convert.ToInt32(Word.WdConstants.wdToggle);
						//Type text into header (Heading 2)
						wordApp.Selection.TypeText("Field Name \tData Type \tSize\tRequired\n");
						//Set selection font and width to bold
						wordApp.Selection.Font.Bold = Convert.ToInt32(Word.WdConstants.wdToggle);
						// The column rows are collected into one string so a single TypeText call
						// writes them all.
						String sColumns = "";
						for (int y=0; y < myDS2.Tables[0].Rows.Count; y++)
						{
							//Iterate through the dataset adding rows with information
							DataRow dr2 = myDS2.Tables[0].Rows[y];
                            // Each line has four tab-separated fields ending in "\n", matching the
                            // header, e.g. "Id\tint\t4\t0\n". Length and Status are written as raw
                            // integers.
                            sColumns = sColumns + (String)dr2["ColumnName"] + "\t" + (String)dr2["DataType"] + "\t" +  Convert.ToInt32(dr2["Length"]) + "\t" + Convert.ToInt32(dr2["Status"]) + "\n";
						}
						//Add table to current content
						wordApp.Selection.TypeText(sColumns);
						//Set Ending Position of Header and table contents
						nEndPos = wordApp.Selection.Start;
						//Select beginning position to end position of above text
						wordApp.Selection.SetRange(nStartPos, nEndPos);
						//START TABLE DEFINITION
						object bBold = true;
						object bItalic = false;
						//Based upon table Separator and value of 1 for row and 4 for columns
						object iSeparate = Word.WdTableFieldSeparator.wdSeparateByTabs;
						object iTableRows = 1;
						// Four columns match the four tab-separated fields of the header and each
						// column row.
						object iTableColumns = 4;
						object iTableFormat = Word.WdTableFormat.wdTableFormatNone;
						//Convert selection range to a table object
						wordApp.Selection.ConvertToTable(ref iSeparate,ref  iSeparate,ref  iTableColumns,ref  iTableFormat,ref bBold,ref  bBold,ref bBold,ref  bBold,ref bBold,ref bItalic,ref bBold,ref bItalic,ref bItalic,ref bBold,ref bBold,ref bBold);
						//Extend the selection to the end of the document
						object oUnit = Word.WdUnits.wdStory;
						object oMove = Word.WdMovementType.wdExtend;
						// With wdStory and wdExtend, the selection runs to the end of the
						// document. The next line then collapses it there.
						wordApp.Selection.EndKey(ref oUnit,ref  oMove);
						//Move the cursor to the end of this position
						wordApp.Selection.Start = wordApp.Selection.End;
						//Extend the selection by five lines.
						oUnit = Word.WdUnits.wdLine;
						object oCount = 5;
						wordApp.Selection.MoveEnd(ref oUnit, ref oCount);
						// The new line separates this table from the next table name.
						wordApp.Selection.TypeText("\n");
						progressBar.PerformStep();
					}
				}
				// The document is saved to the path given in SaveAs and Open.
				wordDoc.Save();
				//Close connection
				myConnection.Close();
			}
			catch (Exception ex)
			{
				// Any failure in the connection, the queries or Word ends up here. Word is left
				// open with whatever was typed so far.
				MessageBox.Show(ex.Message, "DBDocumentor");
			}
		}
	}
}
