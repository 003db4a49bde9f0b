using Xunit;

namespace QualeLor.iService.Data.Common.Tests
{
    public class DbHelperTests
    {
        [Fact]
        public void ConnectOpensTheDatabaseAndReportsAMissingOne()
        {
            Assert.True(DbHelper.Connect("QualeLor", new DbResult()));

            DbResult result = new DbResult();
            Assert.False(DbHelper.Connect("Missing", result));
            Assert.False(result.IsSuccess);
            Assert.Contains("qualelor_missing", result.Message);
        }
    }
}
