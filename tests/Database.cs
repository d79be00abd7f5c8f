using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Npgsql;
using Xunit;

// The tests share the database and the directory, so they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PhotoADSync.Tests
{
    static class Database
    {
        // Runs one statement against the database the settings name, with $1, $2 ... as values.
        public static void Sql(string sql, params object[] values)
        {
            using (var connection = new NpgsqlConnection("Host=127.0.0.1;Port=5432;Database=photos;Username=photosync;Password=photosync"))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                connection.Open();
                foreach (var value in values)
                    command.Parameters.Add(new NpgsqlParameter { Value = value });
                command.ExecuteNonQuery();
            }
        }

        public static byte[] Png(Color color)
        {
            using (var bitmap = new Bitmap(8, 8))
            using (var stream = new MemoryStream())
            {
                using (var graphics = Graphics.FromImage(bitmap))
                    graphics.Clear(color);
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }
    }
}
