/*
 * Calls the portal's helper classes directly, without a running site, and compares each result
 * with fixed expected values. Each test builds its own input: a temp file for the file cache, a
 * DataSet for the two JSON shapes, and an XML site element for session expiry.
 */
using System.Data;
using System.IO;
using System.Xml;
using PelsaTia.CommonHelper;
using Xunit;

namespace Portal.Tests
{
    public class HelperRuleTests
    {
        [Fact]
        public void StoredPasswordsAreBase64OfSha256()
        {
            Assert.Equal("JAvlGPq9JyTdtvBO6x2llnRI1+gxwIyPqCKAn3THIKk=", SecurityHelper.GenerateHash("admin123"));
        }

        [Fact]
        public void FileCacheIsFreshUntilItsMinutesPass()
        {
            string file = Path.GetTempFileName();
            // The file is ten minutes old, so a 30-minute window keeps it fresh and a 5-minute
            // window does not. The test also expects "0" to count as fresh while the file exists,
            // but not after the file is deleted.
            File.SetLastWriteTime(file, System.DateTime.Now.AddMinutes(-10));
            Assert.True(CacheHelper.GetFileCache(file, "0"));
            Assert.True(CacheHelper.GetFileCache(file, "30"));
            Assert.False(CacheHelper.GetFileCache(file, "5"));
            File.Delete(file);
            Assert.False(CacheHelper.GetFileCache(file, "0"));
        }

        [Fact]
        public void JsonOfDataEscapesTheValuesAndListsEachTable()
        {
            DataSet ds = new DataSet();
            ds.Tables.Add("Disks").Columns.Add("Name");
            ds.Tables["Disks"].Rows.Add("3.5\" floppy");
            ds.Tables.Add("Paths").Columns.Add("Name");
            ds.Tables["Paths"].Rows.Add("C:\\temp\nD:");
            ds.Tables.Add("Empty").Columns.Add("Name");
            // The quote in 3.5" and the backslash and newline in the path come back escaped.
            // CreateJsonParameters leaves out the table with no rows, while Dataset2Json keeps it
            // as {"Empty":[]}.
            Assert.Equal("[[ { \"Name\":\"3.5\\\" floppy\"} ],[ { \"Name\":\"C:\\\\temp\\nD:\"} ]]", JsonHelper.CreateJsonParameters(ds));
            Assert.Equal("[{\"Disks\":[{\"Name\":\"3.5\\\" floppy\"}]},{\"Paths\":[{\"Name\":\"C:\\\\temp\\nD:\"}]},{\"Empty\":[]}]", DataHelper.Dataset2Json(ds));
        }

        [Fact]
        public void SiteLevelSessionTimesOutFromTheSitesVisitTime()
        {
            string file = Path.GetTempFileName();
            XmlDocument doc = new XmlDocument();
            // A 5-minute timeout against a visit 30 minutes ago, so the helper must report expiry
            // and clear the Valid attribute on the element it was given.
            doc.LoadXml("<Site Active=\"true\" SessionTimeout=\"5\" Valid=\"127.0.0.1\" VisitDateTime=\"" + System.DateTime.Now.AddMinutes(-30).ToFileTime() + "\" />");
            string cacheTime = "", loginValid = "", role = "Admin";
            bool expired = false;
            SiteUserHelper.GetSiteStatus(doc, file, "Default", "Default_Preview", null, "admin", "127.0.0.1", "Chrome", ref cacheTime, ref loginValid, ref role, ref expired);
            File.Delete(file);
            Assert.True(expired);
            Assert.Equal("", doc.DocumentElement.GetAttribute("Valid"));
        }
    }
}
