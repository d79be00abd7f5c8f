/*
 * Tests the path from the LOGOS table into Logo objects and their thumbnails: a row inserted
 * through Npgsql is read back by Datenbank and ExportLogo, and LogoSaveAsThumbnail is checked on
 * good images, on bytes that are no image and on a database that cannot be reached.
 */
using System.Collections;
using System.Drawing;
using System.Linq;
using Oracle.DataAccess.Client;
using Oracle.DataAccess.Types;
using Xunit;

namespace PhotoADSync.Tests
{
    public class ExportLogoTests
    {
        [Fact]
        public void RowsComeBackFromTheDatabaseAndMakeThumbnails()
        {
            byte[] photo = Database.Png(Color.Blue);
            // The columns are ID, mail address and image bytes, in that order, as OID, Mailadresse
            // and DBLogo show below.
            Database.Sql("INSERT INTO LOGOS VALUES ('t-export', 't-export@test', $1)", photo);
            try
            {
                var db = new Datenbank();
                Assert.True(db.Connect());
                var list = new ExportLogo(db).DbtoLogoList();
                db.Close();

                var row = list.Cast<Logo>().Single(logo => logo.OID == "t-export");
                Assert.Equal("t-export@test", row.Mailadresse);
                Assert.Equal(photo, row.DBLogo.Value);
                Assert.True(new Logo().LogoSaveAsThumbnail(list));
                Assert.NotNull(row.ADLogo);
            }
            finally
            {
                // Done in finally so that a failed assertion still leaves no row behind for the
                // other tests on the same table.
                Database.Sql("DELETE FROM LOGOS WHERE ID = 't-export'");
            }
        }

        [Fact]
        public void UnreachableDatabaseAnswersFalseAndAnEmptyList()
        {
            var db = new Datenbank();
            // Nothing listens on port 1, so opening fails.
            db.oracleStringBuilder = new OracleConnectionStringBuilder("Data Source=127.0.0.1:1/photos;User Id=photosync;Password=photosync");

            Assert.False(db.Connect());
            Assert.Empty(new ExportLogo(db).DbtoLogoList());
        }

        [Fact]
        public void BytesThatAreNoImageFailTheThumbnails()
        {
            var list = new ArrayList
            {
                new Logo("1", "image@test", new OracleBinary(Database.Png(Color.Red)), null),
                new Logo("2", "garbage@test", new OracleBinary(new byte[] { 1, 2, 3 }), null)
            };

            // One bad entry makes the whole call false, even with a good one before it.
            Assert.False(new Logo().LogoSaveAsThumbnail(list));
        }
    }
}
