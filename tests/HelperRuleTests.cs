using System.IO;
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
            File.SetLastWriteTime(file, System.DateTime.Now.AddMinutes(-10));
            Assert.True(CacheHelper.GetFileCache(file, "0"));
            Assert.True(CacheHelper.GetFileCache(file, "30"));
            Assert.False(CacheHelper.GetFileCache(file, "5"));
            File.Delete(file);
            Assert.False(CacheHelper.GetFileCache(file, "0"));
        }
    }
}
