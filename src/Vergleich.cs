/*
 * Writes each logo's thumbnail into the thumbnailPhoto attribute of directory users whose mail
 * matches the logo's address. It searches the first two LDAP roots from the settings, one after
 * the other. For each hit, an existing photo is decoded and compared, and it is replaced only when
 * it differs. A user without a photo gets the new one written directly. An exception that escapes
 * the inner handling ends the whole run, including the remaining logos and the second root.
 */
using System;
using System.Collections;
using System.DirectoryServices;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;

namespace PhotoADSync
{
    class Vergleich
    {
        MemoryStream s;
        ImageConverter converter = new ImageConverter();
        private static NLog.Logger myLogger = NLog.LogManager.GetCurrentClassLogger();


        public Vergleich()
        {
        }

        public void Set(ArrayList list)
        {
            try
            {
                // Exactly two roots are read from LDAParray. If the array has fewer, the index
                // fails and the outer catch ends the run.
                for(int e=0; e < 2; e++)
                {
                    myLogger.Info((e + 1) + ". Durchlauf in: " + Properties.Settings.Default.LDAParray[e]);
                    foreach (Logo lg in list)
                    {
                        // Each logo gets its own root and searcher; both are disposed by the using
                        // blocks once its results have been handled.
                        DirectoryEntry root = new DirectoryEntry(Properties.Settings.Default.LDAParray[e]);
                        DirectorySearcher searcher = new DirectorySearcher(root);
                        // Escaping turns filter metacharacters into hex codes, so an address such
                        // as a*b@x is searched for with a literal star instead of as a wildcard.
                        searcher.Filter = "(&(objectClass=User)(mail=" + EscapeLdapFilter(lg.Mailadresse) + "))";

                        using (root)
                        using (searcher)
                        using (SearchResultCollection results = searcher.FindAll())
                        foreach (SearchResult Sresult in results)
                        {
							DirectoryEntry entryToAddPhotoTo = Sresult.GetDirectoryEntry();
							entryToAddPhotoTo.Username = "EXAMPLE\\photo-sync-user";
							entryToAddPhotoTo.Password = "<PASSWORD>";

							// The thumbnail made by LogoSaveAsThumbnail is re-encoded for every
							// directory hit and stored.
							Bitmap bmp = new Bitmap(lg.ADLogo);
							byte[] b = (byte[])converter.ConvertTo(bmp, typeof(byte[]));

							if (entryToAddPhotoTo.Properties.Contains("thumbnailPhoto"))
                            {
                                // Only the first value of the attribute is read and compared.
                                s = new MemoryStream((entryToAddPhotoTo.Properties["thumbnailPhoto"][0]) as byte[]);
								Bitmap bmpAlt = (Bitmap)Image.FromStream(s);

								if (!AreBitmapEqual(bmpAlt, bmp))
								{
									try
									{
										Insert(entryToAddPhotoTo, b);

									}
									catch (Exception ex)
									{
										myLogger.Info(lg.Mailadresse + ": Zugriff auf User nicht möglich.", ex);
										// Leaves the loop over this logo's search results and
										// moves on to the next logo; the success message is
										// skipped.
										break;
									}

									myLogger.Info(lg.Mailadresse + ": Foto wurde erfolgreich ersetzt.");
								}
								else
								{
									myLogger.Info(lg.Mailadresse + ": Foto bereits vorhanden.");
								}
                            }
							else
							{
								// A failure here is not caught locally, so it reaches the outer
								// catch and stops the whole run.
								Insert(entryToAddPhotoTo, b);
								myLogger.Info(lg.Mailadresse + ": Foto wurde erfolgreich gespeichert.");
							}
                        }
                    }
                }
            }
            catch (Exception e)
            {
                myLogger.FatalException("Suche der User mit hinterlegter E-Mail nicht möglich.", e);
            }
        }

        private static string EscapeLdapFilter(string value)
        {
            if (value == null)
                return value;
            // Backslashes are replaced first so that the backslashes added by the later
            // replacements are not escaped again. For example, "a(b" becomes "a\28b".
            return value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
        }

        private void Insert(DirectoryEntry de, byte[] Imagebyte)
        {
            // Clearing first leaves the new photo as the only value; CommitChanges then writes it
            // to the server.
            de.Properties["thumbnailPhoto"].Clear();
            de.Properties["thumbnailPhoto"].Insert(0, Imagebyte);
            de.CommitChanges();
        }

		/// <summary>
		/// Bitmaps count as equal only when their size and pixel format match and their encoded
		/// bytes have the same SHA-256 hash. Any difference in encoding therefore counts as a
		/// different photo.
		/// </summary>
		private bool AreBitmapEqual(Bitmap pictureOne, Bitmap pictureTwo)
		{
			//If Both Objects are the Same Then there is no need to go any further
			if (ReferenceEquals(pictureOne, pictureTwo))
				return true;

			//If the two pictures are not the same Width or Height it's safe to say they are not the same
			if (!pictureOne.Width.Equals(pictureTwo.Width))
				return false;
			if (!pictureOne.Height.Equals(pictureTwo.Height))
				return false;
			//Pixel Depth Compare

			if (!pictureOne.PixelFormat.Equals(pictureTwo.PixelFormat))
				return false;

			try
			{
				byte[] bmp1 = (byte[])converter.ConvertTo(pictureOne, typeof(byte[]));
				byte[] bmp2 = (byte[])converter.ConvertTo(pictureTwo, typeof(byte[]));

				var sha256 = new SHA256Managed();

				byte[] one = sha256.ComputeHash(bmp1);
				byte[] two = sha256.ComputeHash(bmp2);

				//Compare each byte
				for (var x = 0; x < one.Length && x < two.Length; x++)
				{
					if (!one[x].Equals(two[x]))
						return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				myLogger.FatalException("Vergleich fehlgeschlagen.", ex);
				// A failed comparison counts as different, so the photo is rewritten.
				return false;
			}
		}
	}
}
