/*
 * Drives Crystal Reports .NET only through reflection, so the same build works with whichever of
 * two engine assembly versions can be loaded. Execute maps a command name to one method, and each
 * method writes its outcome into the shared QCrResult and returns the same flag. OpenReport tries
 * the version-12 types first, falls back to the 11R2 types, then creates a ReportDocument and
 * loads it into m_oReport. Every later report command reads that field and the cached Type fields,
 * so OpenReport has to succeed before them. The IsCR12 and IsCR11R2 probes overwrite those same
 * Type fields. Most methods catch their own exceptions and turn them into error text, and Execute
 * catches the rest.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;

namespace Q2CrNet
{
    //
    //  QCrDispatcher
    //
    internal class QCrDispatcher
    {
        /// <summary>
        /// Value kinds a SetParameterValue command can carry, produced from text by TokenizeType;
        /// the shown code uses these members only as switch labels and never reads their numeric
        /// values.
        /// </summary>
        public enum QCrParameterType : byte
        {
            String =   0,
            Long =     1,
            Double =   2,
            Date =     3,
            Time =     4,
            DateTime = 5
        };

        /// <summary>
        /// The loaded ReportDocument, held as object; OpenReport sets it and every report command
        /// uses it as the reflection target, so it stays null until OpenReport succeeds.
        /// </summary>
        private object m_oReport;

        /// <summary>
        /// Types resolved at run time from the engine and shared assemblies by GetCR12Types or
        /// GetCR11R2Types; whichever ran last and succeeded decides which version every reflection
        /// call below works against.
        /// </summary>
        private Type m_typeReportDocument;
        private Type m_typeDataDefinition;
        private Type m_typeDatabase;
        private Type m_typeTables;
        private Type m_typeTable;
        private Type m_typeTableLogOnInfo;
        private Type m_typeConnectionInfo;
        private Type m_typeParameterFields;
        private Type m_typeParameterField;
        private Type m_typeParameterValueKind;
        private Type m_typeExportFormatType;
        private Type m_typeSections;
        private Type m_typeSection;
        private Type m_typeReportDefinition;
        private Type m_typeReportObjects;
        private Type m_typeReportObject;
        private Type m_typeReportObjectKind;
        private Type m_typeSubreportObject;

        //
        //  GetCR12Types
        //
        private bool GetCR12Types()
        {
            bool bReturn = true;

            try
            {
                // Both assemblies are loaded before any field is assigned, so if either load fails
                // the catch returns false and the fields keep whatever an earlier probe stored.
                Assembly assmEngine = Assembly.Load("CrystalDecisions.CrystalReports.Engine, Version=12.0.2000.0, Culture=neutral, PublicKeyToken=692fbea5521e1304" );
                Assembly assmShared = Assembly.Load("CrystalDecisions.Shared, Version=12.0.2000.0, Culture=neutral, PublicKeyToken=692fbea5521e1304" );

                // Assembly.GetType(string) returns null instead of throwing when a name is absent,
                // so true from this method means both loads worked, not that every field is
                // non-null.
                m_typeReportDocument =      assmEngine.GetType("CrystalDecisions.CrystalReports.Engine.ReportDocument");
                m_typeDataDefinition =      assmEngine.GetType("CrystalDecisions.CrystalReports.Engine.DataDefinition");
                m_typeDatabase =            assmEngine.GetType("CrystalDecisions.CrystalReports.Engine.Database");
                m_typeTables =              assmEngine.GetType("CrystalDecisions.CrystalReports.Engine.Tables");
                m_typeTable =               assmEngine.GetType("CrystalDecisions.CrystalReports.Engine.Table");
                m_typeTableLogOnInfo =      assmShared.GetType("CrystalDecisions.Shared.TableLogOnInfo");
                m_typeConnectionInfo =      assmShared.GetType("CrystalDecisions.Shared.ConnectionInfo");
                m_typeParameterFields =     assmShared.GetType("CrystalDecisions.Shared.ParameterFields");
                m_typeParameterField =      assmShared.GetType("CrystalDecisions.Shared.ParameterField");
                m_typeParameterValueKind =  assmShared.GetType("CrystalDecisions.Shared.ParameterValueKind");
                m_typeExportFormatType =    assmShared.GetType("CrystalDecisions.Shared.ExportFormatType");
                m_typeSections =            assmEngine.GetType("CrystalDecisions.CrystalReports.Engine.Sections");
                m_typeSection =             assmEngine.GetType("CrystalDecisions.CrystalReports.Engine.Section");
                m_typeReportDefinition =    assmEngine.GetType("CrystalDecisions.CrystalReports.Engine.ReportDefinition");
                m_typeReportObjects =       assmEngine.GetType("CrystalDecisions.CrystalReports.Engine.ReportObjects");
                m_typeReportObject =        assmEngine.GetType("CrystalDecisions.CrystalReports.Engine.ReportObject");
                m_typeReportObjectKind =    assmShared.GetType("CrystalDecisions.Shared.ReportObjectKind");
                m_typeSubreportObject =     assmEngine.GetType("CrystalDecisions.CrystalReports.Engine.SubreportObject");
            }
            catch( Exception )
            {
                bReturn = false;
            }

            return bReturn;
        }


        //
        //  GetCR11R2Types
        //
        private bool GetCR11R2Types()
        {
            bool bReturn = true;

            try
            {
                // Same resolution as GetCR12Types but against the 11R2 assembly pair; a success
                // here replaces any types the other probe stored.
                Assembly assmEngine = Assembly.Load("CrystalDecisions.CrystalReports.Engine,Version=11.5.3300.0,Culture=neutral,PublicKeyToken=692fbea5521e1304" );
                Assembly assmShared = Assembly.Load("CrystalDecisions.Shared,Version=11.5.3300.0,Culture=neutral,PublicKeyToken=692fbea5521e1304" );

                m_typeReportDocument =      assmEngine.GetType("CrystalDecisions.CrystalReports.Engine.ReportDocument");
                m_typeDataDefinition =      assmEngine.GetType("CrystalDecisions.CrystalReports.Engine.DataDefinition");
                m_typeDatabase =            assmEngine.GetType("CrystalDecisions.CrystalReports.Engine.Database");
                m_typeTables =              assmEngine.GetType("CrystalDecisions.CrystalReports.Engine.Tables");
                m_typeTable =               assmEngine.GetType("CrystalDecisions.CrystalReports.Engine.Table");
                m_typeTableLogOnInfo =      assmShared.GetType("CrystalDecisions.Shared.TableLogOnInfo");
                m_typeConnectionInfo =      assmShared.GetType("CrystalDecisions.Shared.ConnectionInfo");
                m_typeParameterFields =     assmShared.GetType("CrystalDecisions.Shared.ParameterFields");
                m_typeParameterField =      assmShared.GetType("CrystalDecisions.Shared.ParameterField");
                m_typeParameterValueKind =  assmShared.GetType("CrystalDecisions.Shared.ParameterValueKind");
                m_typeExportFormatType =    assmShared.GetType("CrystalDecisions.Shared.ExportFormatType");
                m_typeSections =            assmEngine.GetType("CrystalDecisions.CrystalReports.Engine.Sections");
                m_typeSection =             assmEngine.GetType("CrystalDecisions.CrystalReports.Engine.Section");
                m_typeReportDefinition =    assmEngine.GetType("CrystalDecisions.CrystalReports.Engine.ReportDefinition");
                m_typeReportObjects =       assmEngine.GetType("CrystalDecisions.CrystalReports.Engine.ReportObjects");
                m_typeReportObject =        assmEngine.GetType("CrystalDecisions.CrystalReports.Engine.ReportObject");
                m_typeReportObjectKind =    assmShared.GetType("CrystalDecisions.Shared.ReportObjectKind");
                m_typeSubreportObject =     assmEngine.GetType("CrystalDecisions.CrystalReports.Engine.SubreportObject");
            }
            catch( Exception )
            {
                bReturn = false;
            }

            return bReturn;
        }


        //
        //  QCrDispatcher
        //
        public QCrDispatcher()
        {
        }


        //
        //  Execute
        //
        public bool Execute( Form a_oForm, QCrCommand a_oCommand, QCrResult a_oResult )
        {
            // Stays true when the command name matches no case, so an unknown command returns true
            // while the result's Value keeps what it held, which is false on a fresh QCrResult.
            bool bReturn = true;

            try
            {
                // Recorded before dispatch so the result XML names the command even when argument
                // parsing or the handler throws.
                a_oResult.CommandName = a_oCommand.Name;

                switch( a_oCommand.Name )
                {
                    case "IsCR12":          bReturn = this.IsCR12( a_oResult );
                                            break;

                    case "IsCR11R2":        bReturn = this.IsCR11R2( a_oResult );
                                            break;

                    // Every report command below depends on this one having filled m_oReport and
                    // the Type fields.
                    case "OpenReport":      bReturn = this.OpenReport( a_oCommand.GetParameterString("ReportFPath"),  a_oResult );
                                            break;

                    case "GetLogonInfo":    bReturn = this.GetLogonInfo( a_oResult );
                                            break;

                    case "GetParametersCount": bReturn = this.GetParametersCount( a_oResult );
                                            break;

                    // ID arrives as text and goes through Int32.Parse, so a non-numeric value
                    // throws FormatException before GetParameterInfo runs, and the outer catch
                    // turns that into an error entry.
                    case "GetParameterInfo":bReturn = this.GetParameterInfo( Int32.Parse( a_oCommand.GetParameterString("ID")), a_oResult );
                                            break;

                    case "FindParameter":   bReturn = this.FindParameter( a_oCommand.GetParameterString("Name"), a_oResult );
                                            break;

                    case "SetLogonInfo":    bReturn = this.SetLogonInfo(  a_oCommand.GetParameterString("Server"),
                                                                          a_oCommand.GetParameterString("User"),
                                                                          a_oCommand.GetParameterString("Password"),
                                                                          a_oResult );
                                            break;

                    // TokenizeType turns the Type text into a QCrParameterType and defaults to
                    // String for any unrecognized name, which selects the string overload of
                    // SetParameterValue.
                    case "SetParameterValue": bReturn = this.SetParameterValue( a_oCommand.GetParameterInt("ID"),
                                                                                a_oCommand.GetParameterString("Value"),
                                                                                TokenizeType( a_oCommand.GetParameterString("Type") ),
                                                                                a_oResult );
                                            break;

                    case "SetSelectionFormula": bReturn = this.SetSelectionFormula( a_oCommand.GetParameterString("Formula"), a_oResult );
                                            break;

                    case "GetSelectionFormula": bReturn = this.GetSelectionFormula( a_oResult );
                                            break;

                    // The window state comes from the Size text via TokenizeSize, while Width and
                    // Height form a separate Size; both go to FormViewer unchanged.
                    case "Preview":         bReturn = this.Preview( a_oForm,
                                                                    a_oCommand.GetParameterString("Title"),
                                                                    TokenizeSize( a_oCommand.GetParameterString("Size")),
                                                                    new Size( a_oCommand.GetParameterInt("Width"), a_oCommand.GetParameterInt("Height") ),
                                                                    a_oResult );
                                            break;

                    // The copy count is passed as given; Print adds the other three arguments
                    // itself.
                    case "Print":           bReturn = this.Print( a_oCommand.GetParameterInt("NoOfCopies"), a_oResult );
                                            break;

                    case "ExportToFile":    bReturn = this.ExportToFile( a_oCommand.GetParameterString("FileType"),
                                                                         a_oCommand.GetParameterString("FilePath"),
                                                                         a_oResult );
                                            break;

                    case "CloseReport":     bReturn = this.CloseReport( a_oResult );
                                            break;

                    // Quit sets Value true yet returns false, so the caller of Execute receives
                    // false from a successful Quit.
                    case "Quit":            bReturn = this.Quit( a_oResult );
                                            break;
                }
            }
            catch( Exception oError )
            {
                // Reached for exceptions the handlers do not catch themselves, such as argument
                // extraction and parsing, or a failing CloseReport.
                a_oResult.AddError( oError.Message );

                bReturn = false;
                a_oResult.Value = bReturn;
            }

            return bReturn;
        }

        //
        //  IsCR12
        //
        public bool IsCR12( QCrResult a_oResult )
        {
            try
            {
                // Probing loads the types as a side effect, so a successful IsCR12 leaves the
                // version-12 types in the fields for later calls.
                a_oResult.Value = GetCR12Types();
                // Mirrors the flag as a named value: a successful load stores 1 under CR12 and a
                // failed one stores 0.
                a_oResult.SetNamedValue( "CR12", (a_oResult.Value != true ? 0 : 1) );
            }
            catch( Exception )
            {
                a_oResult.Value = false;
            }

            return a_oResult.Value;
        }


        //
        //  IsCR11R2
        //
        public bool IsCR11R2( QCrResult a_oResult )
        {
            try
            {
                // Like IsCR12, a success here switches the cached types to the 11R2 set, and the
                // flag is stored as 1 or 0 under CR11R2.
                a_oResult.Value = GetCR11R2Types();
                a_oResult.SetNamedValue( "CR11R2", (a_oResult.Value != true ? 0 : 1) );
            }
            catch( Exception )
            {
                a_oResult.Value = false;
            }

            return a_oResult.Value;
        }


        //
        //  OpenReport
        //
        public bool OpenReport( string a_sFPath, QCrResult a_oResult )
        {
            try
            {
                // Prefers the version-12 assemblies and tries 11R2 only when those fail to load,
                // so a machine with both gets version 12.
                bool bVersionFound = GetCR12Types();
                if( bVersionFound != true )
                {
                    bVersionFound = GetCR11R2Types();
                }

                if( bVersionFound != true )
                {
                    // Throwing routes to the catch below, which records the message followed by
                    // the requested path in parentheses and returns false, leaving m_oReport as it
                    // was.
                    throw new ArgumentNullException( "Crystal Reports .NET detected version not found");
                }

                // Replaces any report already held in m_oReport; Load is looked up by its exact
                // (string) signature.
                m_oReport = Activator.CreateInstance( m_typeReportDocument );
                m_typeReportDocument.GetMethod("Load", new Type[]{typeof(string)}).Invoke( m_oReport, new object[]{ a_sFPath } );

                a_oResult.Value = true;
            }
            catch (Exception oError)
            {
                a_oResult.AddError( oError.Message + " (" + a_sFPath + ")");

                a_oResult.Value = false;
            }

            return a_oResult.Value;
        }


        //
        //  SetParameterValue
        //
        public bool SetParameterValue( int a_nID, string a_sValue, QCrParameterType a_eType, QCrResult a_oResult )
        {
            try
            {
                // String, Long and Double pass the raw text to the (int, string) overload with no
                // conversion here, while the date and time kinds are parsed first and passed
                // through the (int, object) overload.
                switch( a_eType )
                {
                    case QCrParameterType.String:
                    case QCrParameterType.Long:
                    case QCrParameterType.Double:
                    {
                        // Long and Double text is not validated here, so a value such as abc for a
                        // Long reaches the engine unchanged.
                        m_typeReportDocument.GetMethod("SetParameterValue", new Type[]{ typeof(int), typeof(string)}).Invoke( m_oReport, new object[]{ a_nID, a_sValue} );
                    } break;

                    case QCrParameterType.Date:
                    {
                        // ParseDate throws FormatException for text not matching yyyy-MM-dd, and
                        // the catch logs it together with the ID and value.
                        m_typeReportDocument.GetMethod("SetParameterValue", new Type[]{ typeof(int), typeof(Object)}).Invoke( m_oReport, new object[]{ a_nID, ParseDate(a_sValue)} );
                    } break;

                    case QCrParameterType.Time:
                    {
                        m_typeReportDocument.GetMethod("SetParameterValue", new Type[]{ typeof(int), typeof(Object)}).Invoke( m_oReport, new object[]{ a_nID, ParseTime(a_sValue)} );
                    } break;

                    case QCrParameterType.DateTime:
                    {
                        m_typeReportDocument.GetMethod("SetParameterValue", new Type[]{ typeof(int), typeof(Object)}).Invoke( m_oReport, new object[]{ a_nID, ParseDateTime(a_sValue)} );
                    } break;
                }

                a_oResult.Value = true;
            }
            catch (Exception oError)
            {
                // The error text carries the index and raw value, e.g. index 2 with value abc
                // gives the message followed by (2: abc).
                a_oResult.AddError( oError.Message + " (" + a_nID + ": " + a_sValue + ")");

                a_oResult.Value = false;
            }

            return a_oResult.Value;
        }


        //
        //  SetSelectionFormula
        //
        public bool SetSelectionFormula( string a_sFormula, QCrResult a_oResult )
        {
            try
            {                
                // Reaches DataDefinition.RecordSelectionFormula in two reflection steps; with no
                // report open the first read has a null target, throws, and lands in the catch.
                PropertyInfo piDataDefinition = m_typeReportDocument.GetProperty("DataDefinition");
                Object oDataDefinition = piDataDefinition.GetValue( m_oReport, null);

                PropertyInfo piRecordSelectionFormula = m_typeDataDefinition.GetProperty("RecordSelectionFormula");
                piRecordSelectionFormula.SetValue( oDataDefinition, a_sFormula, null );

                a_oResult.Value = true;
            }
            catch (Exception oError)
            {
                a_oResult.AddError( oError.Message + " (Formula: " + a_sFormula + ")");

                a_oResult.Value = false;
            }

            return a_oResult.Value;
        }


        //
        //  GetSelectionFormula
        //
        public bool GetSelectionFormula( QCrResult a_oResult )
        {
            try
            {                
                PropertyInfo piDataDefinition = m_typeReportDocument.GetProperty("DataDefinition");
                Object oDataDefinition = piDataDefinition.GetValue( m_oReport, null);

                PropertyInfo piRecordSelectionFormula = m_typeDataDefinition.GetProperty("RecordSelectionFormula");
                // The formula comes back through the named value Formula, while Value only signals
                // success.
                String sFormula = (String)piRecordSelectionFormula.GetValue( oDataDefinition, null );
                a_oResult.SetNamedValue( "Formula", sFormula );

                a_oResult.Value = true;
            }
            catch (Exception oError)
            {
                a_oResult.AddError( oError.Message );

                a_oResult.Value = false;
            }

            return a_oResult.Value;
        }


        //
        //  Preview
        //
        public bool Preview( Form a_oForm, string a_sTitle, QCrSizeType a_eSize, Size a_oSize, QCrResult a_oResult )
        {
            try
            {
                // ShowDialog blocks until the viewer closes, so Value is set true only after the
                // preview is dismissed; the same QCrResult is handed to FormViewer.
                FormViewer oForm = new FormViewer( m_oReport, a_sTitle, a_eSize, a_oSize, a_oResult );
                oForm.ShowDialog( a_oForm );

                a_oResult.Value = true;
            }
            catch (Exception oError)
            {
                a_oResult.AddError( oError.Message );

                a_oResult.Value = false;
            }

            return a_oResult.Value;
        }


        //
        //  Print
        //
        public bool Print( int a_nCopies, QCrResult a_oResult )
        {
            try
            {
                // The false and the two zeros fill the collation and start/end page arguments of
                // the four-argument overload next to the requested copy count.
                MethodInfo miPrintToPrinter = m_typeReportDocument.GetMethod("PrintToPrinter", new Type[]{ typeof(int), typeof(bool), typeof(int), typeof(int) } );
                miPrintToPrinter.Invoke( m_oReport, new object[]{ a_nCopies, false, 0, 0 }  );

                a_oResult.Value = true;
            }
            catch (Exception oError)
            {
                a_oResult.AddError( oError.Message );

                a_oResult.Value = false;
            }

            return a_oResult.Value;
        }


        //
        //  ExportToFile
        //
        public bool ExportToFile( string a_sFileType, string a_sFilePath, QCrResult a_oResult )
        {
            try
            {
                // Set true up front; only the default branch or a thrown exception turns it false.
                a_oResult.Value = true;

                // The overload is found by the reflected ExportFormatType, so the member names
                // parsed below must exist in whichever version was loaded.
                MethodInfo miExportToDisk = m_typeReportDocument.GetMethod("ExportToDisk", new Type[]{ m_typeExportFormatType, typeof(string) } );

                Object oType = null;
                // Matching is on the exact, case-sensitive text, e.g. PDF maps to
                // PortableDocFormat but pdf goes to the default branch.
                switch( a_sFileType )
                {
                    case "PDF":     oType = Enum.Parse( m_typeExportFormatType, "PortableDocFormat"); break;
                    case "RTF":     oType = Enum.Parse( m_typeExportFormatType, "RichText");          break;
                    case "HTML":    oType = Enum.Parse( m_typeExportFormatType, "HTML40");            break;
                    case "XML":     oType = Enum.Parse( m_typeExportFormatType, "Xml");               break;

                    default:
                    {
                        a_oResult.AddError( string.Format("Unsupported file export type: {0}", a_sFileType) );
                        a_oResult.Value = false;
                    } break;
                }

                miExportToDisk.Invoke( m_oReport, new object[]{ oType, a_sFilePath }  );
            }
            catch (Exception oError)
            {
                a_oResult.AddError( oError.Message );

                a_oResult.Value = false;
            }

            return a_oResult.Value;
        }


        //
        //  CloseReport
        //
        private bool CloseReport( QCrResult a_oResult )
        {
            // There is no try here, so a missing report or a Close failure propagates to Execute,
            // which records the message and returns false.
            m_typeReportDocument.GetMethod("Close").Invoke( m_oReport, new object[]{} );
            a_oResult.Value = true;
            return a_oResult.Value;
        }


        //
        //  Quit
        //
        private bool Quit( QCrResult a_oResult )
        {
            a_oResult.Value = true;
            return false;
        }


        //
        //  GetLogonInfo
        //
        public bool GetLogonInfo( QCrResult a_oResult )
        {
            try
            {
                // Walks Database, Tables, the first table's LogOnInfo and its ConnectionInfo; only
                // table 0 is read, and only ServerName and UserID are returned, never the
                // password.
                object oDatabase        = m_typeReportDocument.GetProperty("Database").GetValue( m_oReport, null );
                object oTables          = m_typeDatabase.GetProperty("Tables").GetValue( oDatabase, null );
                object oTable           = m_typeTables.GetProperty("Item", new Type[]{ typeof(int) } ).GetValue( oTables, new object[]{ 0 } );
                object oLogOnInfo       = m_typeTable.GetProperty("LogOnInfo").GetValue( oTable, null );
                object oConnectionInfo  = m_typeTableLogOnInfo.GetProperty("ConnectionInfo").GetValue( oLogOnInfo, null );
                string sServer          = (String)m_typeConnectionInfo.GetProperty("ServerName").GetValue( oConnectionInfo, null);
                string sUserID          = (String)m_typeConnectionInfo.GetProperty("UserID").GetValue( oConnectionInfo, null);

                a_oResult.SetNamedValue( "Server", sServer );
                a_oResult.SetNamedValue( "User", sUserID );

                a_oResult.Value = true;
            }
            catch (Exception oError)
            {
                a_oResult.AddError( oError.Message );

                a_oResult.Value = false;
            }

            return a_oResult.Value;
        }


        //
        //  SetLogonInfo
        //
        public bool SetLogonInfo( string a_sServer, string a_sUser, string a_sPassword, QCrResult a_oResult )
        {
            try
            {
                // Scans every report object in every section for subreports, applies the logon to
                // each one opened by name, and then applies it to the main report.
                object oReportDefinition    = m_typeReportDocument.GetProperty("ReportDefinition").GetValue( m_oReport, null );
                object oSections            = m_typeReportDefinition.GetProperty("Sections").GetValue( oReportDefinition, null );
                int nCount                  = (int)m_typeSections.GetProperty("Count").GetValue( oSections, null );
                // Combines the outcome of each SetLogonInfoIntern call, so one failing report
                // makes the final Value false while the loop keeps going; e.g. a failed subreport
                // and a successful main report still end false.
                bool bApplied               = true;

                for( int iSection = 0; iSection < nCount; iSection++ )
                {
                    object oSection         = m_typeSections.GetProperty("Item", new Type[]{ typeof(int) }).GetValue( oSections, new object[]{ iSection } );
                    object oReportObjects   = m_typeSection.GetProperty("ReportObjects").GetValue( oSection, null );
                    int nObjectCount        = (int)m_typeReportObjects.GetProperty("Count").GetValue( oReportObjects, null );

                    for( int iObject = 0; iObject < nObjectCount; iObject++ )
                    {
                        object oReportObject    = m_typeReportObjects.GetProperty("Item", new Type[]{ typeof(int) }).GetValue( oReportObjects, new object[]{ iObject } );
                        object oReportKind      = m_typeReportObject.GetProperty("Kind").GetValue( oReportObject, null );
                        // The kind is compared by enum member name, so no compile-time reference
                        // to ReportObjectKind is needed.
                        string sReportObjectKind= Enum.GetName( m_typeReportObjectKind, oReportKind );

                        if( sReportObjectKind == "SubreportObject" )
                        {
                            String sSubreportName = (String)m_typeSubreportObject.GetProperty("SubreportName").GetValue( oReportObject, null );
                            // OpenSubreport is called once per subreport object found, so a
                            // subreport that appears twice is updated twice.
                            MethodInfo miOpenSubreport = m_typeReportDocument.GetMethod("OpenSubreport", new Type[]{ typeof(String) } );
                            object oSubReport = miOpenSubreport.Invoke( m_oReport, new object[]{ sSubreportName } );

                            bApplied &= SetLogonInfoIntern( oSubReport, a_sServer, a_sUser, a_sPassword, a_oResult );
                        }
                    }
                }

                // SetLogonInfoIntern also writes a_oResult.Value on each call; the assignment
                // after this one replaces those values with the combined flag.
                bApplied &= SetLogonInfoIntern( m_oReport, a_sServer, a_sUser, a_sPassword, a_oResult );
                a_oResult.Value = bApplied;
            }
            catch (Exception oError)
            {
                a_oResult.AddError( oError.Message );

                a_oResult.Value = false;
            }

            return a_oResult.Value;
        }


        //
        //  SetLogonInfoIntern
        //
        private bool SetLogonInfoIntern( object a_oReport, string a_sServer, string a_sUser, string a_sPassword, QCrResult a_oResult )
        {
            try
            {
                // One ConnectionInfo instance is built from the three values and assigned to every
                // table of the given report.
                Object oConnectionInfoTemp = Activator.CreateInstance( m_typeConnectionInfo );
                m_typeConnectionInfo.GetProperty("ServerName").SetValue( oConnectionInfoTemp, a_sServer, null );
                m_typeConnectionInfo.GetProperty("UserID").SetValue( oConnectionInfoTemp, a_sUser, null );
                m_typeConnectionInfo.GetProperty("Password").SetValue( oConnectionInfoTemp, a_sPassword, null );

                object oDatabase        = m_typeReportDocument.GetProperty("Database").GetValue( a_oReport, null );
                object oTables          = m_typeDatabase.GetProperty("Tables").GetValue( oDatabase, null );
                int nCount              = (int)m_typeTables.GetProperty("Count").GetValue( oTables, null );

                for( int iTable = 0; iTable < nCount; iTable++ )
                {
                    object oTable       = m_typeTables.GetProperty("Item", new Type[]{ typeof(int) } ).GetValue( oTables, new object[]{ iTable } );
                    // The table's own LogOnInfo object is changed in place and then handed back to
                    // ApplyLogOnInfo on the same table.
                    object oLogOnInfo   = m_typeTable.GetProperty("LogOnInfo").GetValue( oTable, null );
                    m_typeTableLogOnInfo.GetProperty("ConnectionInfo").SetValue( oLogOnInfo, oConnectionInfoTemp, null );
                    // This runs once per table; with zero tables nothing is changed and the method
                    // still reports true.
                    MethodInfo miApplyLogOnInfo = m_typeTable.GetMethod( "ApplyLogOnInfo" );
                    miApplyLogOnInfo.Invoke( oTable, new object[] {oLogOnInfo} );
                }

                a_oResult.Value = true;
            }
            catch (Exception oError)
            {
                a_oResult.AddError( oError.Message );

                a_oResult.Value = false;
            }

            return a_oResult.Value;
        }


        //
        //  GetParametersCount
        //
        public bool GetParametersCount( QCrResult a_oResult )
        {
            try
            {
                // Count is returned as text under the named value Count; positions 0 to Count-1
                // are the IDs that GetParameterInfo and SetParameterValue take.
                object oParameterFields = m_typeReportDocument.GetProperty("ParameterFields").GetValue( m_oReport, null );
                int nCount = (int)m_typeParameterFields.GetProperty("Count").GetValue( oParameterFields, null );

                a_oResult.SetNamedValue( "Count", nCount );
                a_oResult.Value = true;
            }
            catch (Exception oError)
            {
                a_oResult.AddError( oError.Message );

                a_oResult.Value = false;
            }

            return a_oResult.Value;
        }


        //
        //  GetParameterInfo
        //
        public bool GetParameterInfo( int a_nID, QCrResult a_oResult )
        {
            try
            {
                object oParameterFields = m_typeReportDocument.GetProperty("ParameterFields").GetValue( m_oReport, null );
                // a_nID is a zero-based position in ParameterFields, the same index FindParameter
                // reports.
                object oParameterField  = m_typeParameterFields.GetProperty("Item", new Type[]{ typeof(int)} ).GetValue( oParameterFields, new object[]{ a_nID } );
                string sName            = (String)m_typeParameterField.GetProperty("Name").GetValue( oParameterField, null);
                object oType            = m_typeParameterField.GetProperty("ParameterValueType").GetValue( oParameterField, null);

                a_oResult.SetNamedValue( "Name", sName );
                // If the kind value is not defined in the enum, Enum.GetName returns null, the
                // Replace in ComposeParameterTypeName throws, and this catch records it.
                a_oResult.SetNamedValue( "Type", ComposeParameterTypeName(oType) );

                a_oResult.Value = true;
            }
            catch (Exception oError)
            {
                a_oResult.AddError( oError.Message );

                a_oResult.Value = false;
            }

            return a_oResult.Value;
        }


        //
        //  FindParameter
        //
        public bool FindParameter( string a_sName, QCrResult a_oResult )
        {
            try
            {
                object oParameterFields = m_typeReportDocument.GetProperty("ParameterFields").GetValue( m_oReport, null );
                int nCount = (int)m_typeParameterFields.GetProperty("Count").GetValue( oParameterFields, null );
                bool bFound = false;

                // Stops at the first exact, case-sensitive name match, so with duplicate names the
                // lowest index wins.
                for( int i = 0; i < nCount && bFound == false; i++ )
                {
                    object oParameterField  = m_typeParameterFields.GetProperty("Item", new Type[]{ typeof(int)} ).GetValue( oParameterFields, new object[]{ i } );
                    string sName            = (String)m_typeParameterField.GetProperty("Name").GetValue( oParameterField, null);
                    if( sName == a_sName )
                    {
                        a_oResult.SetNamedValue( "ID", i );
                        bFound = true;
                    }
                }

                if( bFound == false )
                {
                    // A miss stores -1 and leaves Value false without adding an error; e.g. a name
                    // absent from three fields is compared against all three first.
                    a_oResult.SetNamedValue( "ID", -1 );
                }

                a_oResult.Value = bFound;
            }
            catch (Exception oError)
            {
                a_oResult.AddError( oError.Message );

                a_oResult.Value = false;
            }

            return a_oResult.Value;
        }


        /// <summary>
        /// Converts a ParameterValueKind value to its member name with every occurrence of
        /// Parameter removed, e.g. a member named NumberParameter becomes Number.
        /// </summary>
        public string ComposeParameterTypeName( object a_oParameterType )
        {
            string sName = Enum.GetName( m_typeParameterValueKind, a_oParameterType );

            sName = sName.Replace( "Parameter", "");
            
            return sName;
        }

        //
        //  TokenizeType
        //
        static public QCrParameterType TokenizeType( string a_sTypeName )
        {
            // The input is lower-cased first, so DateTime, datetime and DATETIME all map alike;
            // anything else, including String, stays String.
            QCrParameterType eType = QCrParameterType.String;

            switch( a_sTypeName.ToLower() )
            {
                case "long":   eType = QCrParameterType.Long;     break;
                case "double": eType = QCrParameterType.Double;   break;
                case "date":   eType = QCrParameterType.Date;     break;
                case "time":   eType = QCrParameterType.Time;     break;
                case "datetime": eType = QCrParameterType.DateTime; break;
            }
            
            return eType;
        }


        //
        //  TokenizeSize
        //
        static public QCrSizeType TokenizeSize( string a_sSizeName )
        {
            // Lower-cased the same way; any unrecognized text falls back to Default.
            QCrSizeType eSize = QCrSizeType.Default;

            switch( a_sSizeName.ToLower() )
            {
                case "normal":      eSize = QCrSizeType.Normal;      break;
                case "maximized":   eSize = QCrSizeType.Maximized;   break;
                case "minimized":   eSize = QCrSizeType.Minimized;   break;
                case "default":     eSize = QCrSizeType.Default;     break;
            }
            
            return eSize;
        }


        //
        //  Parse date
        //
        static public DateTime ParseDate( string a_sText )
        {
            // The null provider means the current culture's format info, and the text must match
            // the pattern exactly, with no time part.
            return DateTime.ParseExact( a_sText, "yyyy-MM-dd", null );
        }


        //
        //  Parse time
        //
        static public DateTime ParseTime( string a_sText )
        {
            // Prefixing a fixed date lets bare HH:mm:ss text parse with the full pattern; the date
            // part of the result is that of DateTime.MinValue, and only the time carries meaning.
            return DateTime.ParseExact( "0001-01-01T" + a_sText, "yyyy-MM-ddTHH:mm:ss", null );
        }


        //
        //  Parse datetime
        //
        static public DateTime ParseDateTime( string a_sText )
        {
            // Requires the literal T between date and time and a 24-hour time to the second;
            // fractions and offsets do not match the pattern.
            return DateTime.ParseExact( a_sText, "yyyy-MM-ddTHH:mm:ss", null );
        }
   }
}
