/*
 * Keeps one Oracle connection whose connection string comes from the application settings. The
 * constructor only parses that setting into a builder. Connect creates and opens the connection,
 * and Close shuts it again. OraVerbindung stays null until Connect runs, so other code may use it
 * only after a successful Connect. Errors are logged, not thrown, and Connect reports them by
 * returning false.
 */
using System;
using Oracle.DataAccess.Client;

namespace PhotoADSync
{
    class Datenbank
    {
        private static NLog.Logger myLogger = NLog.LogManager.GetCurrentClassLogger();
        private OracleConnectionStringBuilder connectionStringBuilder;
        OracleConnection oraVerbindung;

        public OracleConnectionStringBuilder oracleStringBuilder { get => connectionStringBuilder; set => connectionStringBuilder = value; }
        public OracleConnection OraVerbindung { get => oraVerbindung; set => oraVerbindung = value; }

        public Datenbank()
        {
            try
            {
                String dbContext = Properties.Settings.Default.Datenbank;
                // If this throws an OracleException, it is logged and the builder stays null, so a
                // later Connect fails in its general catch and returns false.
                oracleStringBuilder = new OracleConnectionStringBuilder(dbContext);
            }
            catch (OracleException err)
            {
                myLogger.FatalException("Oracle Fehler Datenbank()", err);
            }
        }

        public bool Connect()
        {
            try
            {
                OraVerbindung = new OracleConnection(oracleStringBuilder.ConnectionString);
                myLogger.Trace("Oracle Verbindung erfolgreich.");
                // The server is reached here, so the trace line above is written even when opening
                // fails.
                OraVerbindung.Open();
                myLogger.Debug("Oracle Verbindung geöffnet.");

                return true;
            }
            catch (OracleException err)
            {
                myLogger.FatalException("Oracle Fehler Datenbank()", err);
                return false;
            }
            catch(Exception ex)
            {
                myLogger.FatalException("Fehler beim Verbindungaufbau.", ex);
                return false;
            }
        }

        public void Close()
        {
            try
            {
                // If Connect was never called, OraVerbindung is null; the exception this causes is
                // logged by the catch below.
                if (OraVerbindung.State == System.Data.ConnectionState.Open)
                {
                    OraVerbindung.Close();
                    myLogger.Info("Oracle Verbindung beendet.");
                }
                else
                {
                    myLogger.Warn("Beenden der Verbindung nicht möglich, da keine Verbindung vorhanden.");
                }
            }
            catch (Exception err)
            {
                myLogger.FatalException("Fehler beim Schließen der Oracle Verbindung", err);
            }
        }

    }
}
