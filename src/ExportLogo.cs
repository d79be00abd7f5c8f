/*
 * Reads logo rows from Oracle through the connection of a shared Datenbank, using a query text
 * taken from the application settings. Each row must give an id, a mail address and a binary photo
 * in columns 0 to 2. Each row becomes a Logo that has no image yet. On any error the error is
 * logged and the rows collected up to then are returned.
 */
using System;
using System.Collections;
using System.DirectoryServices;
using Oracle.DataAccess.Client;
using Oracle.DataAccess.Types;

namespace PhotoADSync
{
    class ExportLogo
    {
        private static NLog.Logger myLogger = NLog.LogManager.GetCurrentClassLogger();
        Datenbank db;
        public Datenbank DB { get => db; set => db = value; }

        public ExportLogo(Datenbank db)
        {
            this.DB = db;
        }

        public ArrayList DbtoLogoList()
        {        
            String dbContent = Properties.Settings.Default.Logo;
            ArrayList list = new ArrayList();
            try
            {
                OracleCommand oraCmd = new OracleCommand(dbContent, DB.OraVerbindung);
                // With -1, whole LONG and LONG RAW values are fetched on the first read, so column
                // 2 holds the full photo and not only its first part.
                oraCmd.InitialLONGFetchSize = -1;
                OracleDataReader oraDataReader = oraCmd.ExecuteReader();

                while (oraDataReader.Read())
                {
                    // GetString fails on a null id or mail, and the catch then ends the read, so
                    // only the rows before that one are returned.
                    String OID = oraDataReader.GetString(0);
                    String Mail = oraDataReader.GetString(1);
                    OracleBinary oBin = oraDataReader.GetOracleBinary(2);
                    // A row without a photo has nothing to write and is left out.
                    if (oBin.IsNull)
                        continue;
                    list.Add(new Logo(OID, Mail, oBin, null));
                }
                oraDataReader.Close();
                oraDataReader.Dispose();
            }
            catch (Exception e)
            {
                myLogger.FatalException("Hinzufügen des Logos nicht möglich.", e);
            }
            return list;
        }     
    }
}
