/*
 * Runs the sync only when the first argument is "debug" in any letter case, such as "Debug" or
 * "DEBUG"; otherwise it exits at once. The steps run in order: connect, load logos, make
 * thumbnails, write them to the directory only if every thumbnail succeeded, close the connection
 * if it was opened, then wait for a key.
 */
using System;

namespace PhotoADSync
{
    class Program
    {
        private static NLog.Logger myLogger = NLog.LogManager.GetCurrentClassLogger();

        static void Main(string[] args)
        {

            if (args.Length > 0 && (args[0].ToLower() == "debug"))
            {
                try
                {               
                    //Init Verbindung       
                    Datenbank db = new Datenbank();
                    // The result is not checked before reading. If Connect failed, DbtoLogoList
                    // logs the error and returns an empty list, and the steps below then run over
                    // nothing.
                    bool verbindung = db.Connect();
                    ExportLogo exportlogo = new ExportLogo(db);      
                    
                    //Logos Laden
                    var ldb = exportlogo.DbtoLogoList();
                    
                    //Logo als Thumbnail abspeichern
                    Logo logo = new Logo();
                    // This instance holds no data; it only provides the conversion method for the
                    // list.
                    bool gespeichert = logo.LogoSaveAsThumbnail(ldb);
                    if (gespeichert)
                    {                       
                        //Zugriff auf Active Directory und Abgleich der User
                        Vergleich comp = new Vergleich();
                        comp.Set(ldb);                
                    }

                    //Beenden Verbindung
                    if (verbindung)
                    {
                        // Skipped when Connect returned false, since Close would only log a
                        // warning or an error.
                        db.Close();
                    }
                    //Programmbeenden
                    Console.Out.WriteLine("Beenden mit beliebiger Taste");
                    Console.ReadKey();
                }
                catch (Exception e)
                {
                    myLogger.FatalException("Fehler im Program.cs", e);
                    Console.Out.WriteLine("Beenden mit beliebiger Taste");
                    Console.ReadKey();
                }
            }
        }
    }
}
