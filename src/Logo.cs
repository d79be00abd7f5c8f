/*
 * Carries one person's photo from the database to the directory. DBLogo holds the raw Oracle
 * bytes, and ADLogo holds a 120 x 120 image made from them. LogoSaveAsThumbnail runs on a
 * separate, empty Logo. It takes the whole list, decodes each item's bytes through
 * ByteArrayToImage and stores the thumbnail back on that same item.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using Oracle.DataAccess.Client;
using Oracle.DataAccess.Types;

namespace PhotoADSync
{
    class Logo
    {
        string oid;
        string mailadresse;
        OracleBinary dblogo;
        Image adlogo;

        public string OID { get => oid; set => oid = value; }
        public string Mailadresse { get => mailadresse; set => mailadresse = value; }
        public OracleBinary DBLogo { get => dblogo; set => dblogo = value; }
        public Image ADLogo { get => adlogo; set => adlogo = value; }

        private static NLog.Logger myLogger = NLog.LogManager.GetCurrentClassLogger();

        public Logo() { }
        public Logo(string id, String email, OracleBinary dbLogo, Image adLogo)
        {
            OID = id;
            Mailadresse = email;
            DBLogo = dbLogo;
            ADLogo = adLogo;        
        }

        /// <summary>
        /// GetThumbnailImage requires a delegate, and this one never asks it to stop.
        /// </summary>
        private bool ThumbnailCallback()
        {
            return true;
        }

        /// <summary>
        /// Returns null on unreadable bytes; the stream is disposed once the image is built.
        /// The image read from the stream needs it as long as it lives, so a copy is returned.
        /// </summary>
        public Image ByteArrayToImage(byte[] byteArrayIn)
        {
            try
            {
                // A null array makes this constructor throw; the catch below turns that into a
                // null result.
                MemoryStream ms = new MemoryStream(byteArrayIn);
                using (ms)
                {
                    ms.Position = 0;
                    using (Image streamImage = Image.FromStream(ms))
                    {
                        return new Bitmap(streamImage);
                    }
                }
            }
            catch(Exception e)
            {
                myLogger.FatalException("Image konnte nicht erstellt werden.", e);
                return null;
            }
        }

        /// <summary>
        /// Stops at the first failing item and returns false. The items before it keep their
        /// thumbnails, and the later ones keep ADLogo null. For example, if ByteArrayToImage
        /// returns null, the GetThumbnailImage call throws and lands in the catch.
        /// </summary>
        public bool LogoSaveAsThumbnail(ArrayList list)
        {
            try
            {
                foreach (Logo lg in list)
                {
                    var img = ByteArrayToImage(lg.DBLogo.Value);
                    // Only the full-size decoded image is disposed here; the thumbnail is a
                    // separate image that outlives this block.
                    using (img)
                    {
                        Image.GetThumbnailImageAbort callback = new
                                    Image.GetThumbnailImageAbort(ThumbnailCallback);
                        // 120 x 120, the size GDI+ and libgdiplus take when both are 0 (Mono's
                        // System.Drawing rejects 0 as an invalid thumbnail size).
                        var logo = img.GetThumbnailImage(120, 120, callback, IntPtr.Zero);
                        lg.ADLogo = logo;
                    }               
                }              
                return true;
            }
            catch (Exception e)
            {
                myLogger.FatalException("Logo konnte nicht gespeichert werden", e);
                return false;
            }
        }
    }
}
