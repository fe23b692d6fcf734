using System.Collections.Generic;
using torsatra.Common.DTO;
using torsatra.Common.Model;
using torsatra.Common.Util;
using Xunit;

namespace Extractor.Tests
{
    public class CommonUtilTests
    {
        [Fact]
        public void CacheKeepsAValueUntilItExpires()
        {
            CacheUtil.Set("tests.kept", "42", 1);
            CacheUtil.Set("tests.expired", "1", 0);

            Assert.True(CacheUtil.IsKeyExists("tests.kept"));
            Assert.Equal(42, CacheUtil.Get<int>("tests.kept"));
            Assert.False(CacheUtil.IsKeyExists("tests.expired"));
            Assert.Equal("", CacheUtil.Get<string>("tests.missing"));
        }

        [Fact]
        public void DataItemKeysIgnoreCaseAndValuesConvert()
        {
            var item = new DataItem();
            item.SetData("Port", "5432");
            item.SetData("USE_PROXY", "true");
            item.SetData("port", "3306");

            Assert.Equal(2, item.Count);
            Assert.Equal(new[] { "Port", "USE_PROXY" }, item.DataKeyToArray());
            Assert.Equal(3306, item.GetValByKey<int>("PORT"));
            Assert.True(item.GetValByKey<bool>("use_proxy"));
            Assert.False(item.ContainsKey("HOST"));
        }

        [Fact]
        public void TaskExtractorConfigSurvivesAnXmlRoundTrip()
        {
            var config = new TaskExtractorConfig { IsExternalEncryptDataOn = true };
            config.Connection.Type = ConnectionType.Mysql;
            config.Connection.Settings["HOST"] = "127.0.0.1";
            config.SessionStart.Add("SET NAMES utf8");
            config.Tables.Add(new TaskExtractorConfigTable { TableType = "users", SQL = "SELECT * FROM users", MaxLine = 100 });

            var read = TaskExtractorConfig.FromXML(TaskExtractorConfig.ToXML(config));

            Assert.True(read.IsExternalEncryptDataOn);
            Assert.Equal(ConnectionType.Mysql, read.Connection.Type);
            Assert.Equal(new Dictionary<string, string> { { "HOST", "127.0.0.1" } }, read.Connection.Settings);
            Assert.Equal(new[] { "SET NAMES utf8" }, read.SessionStart);
            Assert.Equal("users", read.Tables[0].TableType);
            Assert.Equal("SELECT * FROM users", read.Tables[0].SQL);
            Assert.Equal(100, read.Tables[0].MaxLine);
        }
    }
}
