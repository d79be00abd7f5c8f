/*
 * Runs the built program under mono against rows it inserts into LOGOS and users it adds to the
 * directory with the OpenLDAP tools, then reads each user's thumbnailPhoto back with ldapsearch to
 * check what was written. The constructor and Dispose both remove every t-sync row and the four
 * test users, so each test starts and ends with none of them. Every program is started through
 * Run, which feeds its standard input and returns what it printed. The program is given a newline
 * so that it gets past its closing key prompt and exits.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace PhotoADSync.Tests
{
    // Starts the built exe as its user does, against rows and directory users of its own.
    public class SyncJobTests : IDisposable
    {
        static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PhotoADSync.exe");
        /// <summary>
        /// -x binds with a simple password rather than SASL.
        /// </summary>
        const string Server = "-x -H ldap://127.0.0.1:3890 ";
        const string Admin = Server + "-D CN=admin,DC=example,DC=com -w admin ";
        /// <summary>
        /// Two users share one mail address in different OUs; Dn adds the DC parts.
        /// </summary>
        static readonly string[] Users = { "t-sync-new,OU=Verwaltung", "t-sync-new,OU=Schulen", "t-sync-diff,OU=Verwaltung", "t-sync-star,OU=Verwaltung" };

        /// <summary>
        /// Also clears anything left over by an earlier run that stopped midway.
        /// </summary>
        public SyncJobTests() => Dispose();

        public void Dispose()
        {
            Database.Sql("DELETE FROM LOGOS WHERE ID LIKE 't-sync-%'");
            // -c keeps deleting the other DNs when one does not exist.
            Run("ldapdelete", Admin + "-c", string.Join("\n", Users.Select(Dn)) + "\n");
        }

        [Fact]
        public void DebugRunWritesEachPhotoIntoTheUsersOfItsMailInBothPaths()
        {
            // Row 1 matches two users, row 2 a user who already has a red photo, row 3 has no
            // photo, and row 4's star must not match t-sync-star@test as an LDAP wildcard would.
            Database.Sql("INSERT INTO LOGOS VALUES ('t-sync-1', 't-sync-new@test', $1), ('t-sync-2', 't-sync-diff@test', $1), " +
                "('t-sync-3', 't-sync-none@test', NULL), ('t-sync-4', 't-sync-*', $1)", Database.Png(Color.Blue));
            AddUser(Users[0], "t-sync-new@test");
            AddUser(Users[1], "t-sync-new@test");
            AddUser(Users[2], "t-sync-diff@test", Database.Png(Color.Red));
            AddUser(Users[3], "t-sync-star@test");

            Run("mono", Exe + " debug", "\n");

            Assert.Equal(Color.Blue.ToArgb(), PhotoColor(Users[0]));
            Assert.Equal(Color.Blue.ToArgb(), PhotoColor(Users[1]));
            Assert.Equal(Color.Blue.ToArgb(), PhotoColor(Users[2]));
            Assert.Null(PhotoColor(Users[3]));

            // The thumbnail is stored, and a second run finds it equal.
            string csn = Attribute(Users[0], "entryCSN");
            // entryCSN changes on every modify, so an equal value shows the second run wrote
            // nothing.
            Assert.Contains("t-sync-new@test: Foto bereits vorhanden.", Run("mono", Exe + " debug", "\n"));
            Assert.Equal(csn, Attribute(Users[0], "entryCSN"));
        }

        [Fact]
        public void NoUserChangesWithoutDebugWithARowThatIsNoImageOrWithoutTheDatabase()
        {
            Database.Sql("INSERT INTO LOGOS VALUES ('t-sync-1', 't-sync-new@test', $1)", Database.Png(Color.Blue));
            AddUser(Users[0], "t-sync-new@test");

            // Without the debug argument nothing is written.
            Run("mono", Exe, "\n");
            Assert.Null(PhotoColor(Users[0]));

            // A row that is no image stops all writes, including the valid user's.
            Database.Sql("INSERT INTO LOGOS VALUES ('t-sync-2', 't-sync-bad@test', $1)", new byte[] { 1, 2, 3 });
            Run("mono", Exe + " debug", "\n");
            Assert.Null(PhotoColor(Users[0]));
            Database.Sql("DELETE FROM LOGOS WHERE ID = 't-sync-2'");

            string config = Exe + ".config", settings = File.ReadAllText(config);
            // Points the program's data source at port 1, where nothing listens; the finally
            // restores the file for later tests.
            File.WriteAllText(config, settings.Replace("127.0.0.1:5432/", "127.0.0.1:1/"));
            try
            {
                Assert.EndsWith("Beenden mit beliebiger Taste\n", Run("mono", Exe + " debug", "\n"));
            }
            finally
            {
                File.WriteAllText(config, settings);
            }
            Assert.Null(PhotoColor(Users[0]));
        }

        static string Dn(string user) => "CN=" + user + ",DC=example,DC=com";

        static void AddUser(string user, string mail, byte[] photo = null) =>
            Run("ldapadd", Admin, "dn: " + Dn(user) + "\nobjectClass: user\nsn: test\nmail: " + mail + "\n" +
                (photo == null ? "" : "thumbnailPhoto:: " + Convert.ToBase64String(photo) + "\n"));

        static string Attribute(string user, string name)
        {
            // -LLL drops the LDIF comments and version, ldif-wrap=no keeps the base64 photo on one
            // line, and -s base reads the entry alone.
            string line = Run("ldapsearch", Server + "-LLL -o ldif-wrap=no -s base -b " + Dn(user) + " " + name)
                .Split('\n').FirstOrDefault(l => l.StartsWith(name + ":"));
            // The text after the first space, e.g. the base64 after "thumbnailPhoto::"; null when
            // the attribute is absent.
            return line?.Substring(line.IndexOf(' ') + 1);
        }

        // The colour in the middle of a 120 x 120 photo.
        static int? PhotoColor(string user)
        {
            string photo = Attribute(user, "thumbnailPhoto");
            if (photo == null)
                return null;
            using (var bitmap = new Bitmap(new MemoryStream(Convert.FromBase64String(photo))))
                return bitmap.Size == new Size(120, 120) ? bitmap.GetPixel(60, 60).ToArgb() : 0;
        }

        // Runs a program with the given standard input and answers what it printed.
        static string Run(string file, string arguments, string input = "")
        {
            var start = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            using (var process = Process.Start(start))
            {
                process.StandardInput.Write(input);
                // Closing stdin lets a program that reads past the given input see its end instead
                // of waiting.
                process.StandardInput.Close();
                // Reading all output before WaitForExit keeps a full pipe from blocking the child.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
