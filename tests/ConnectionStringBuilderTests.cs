/*
 * Checks that OracleDirectConnectionStringBuilder fills ${...} placeholders from a settings
 * dictionary whose keys may differ in case, and appends settings that match no placeholder as
 * key=value pairs.
 */
using System.Collections.Generic;
using SOLDERA.DAC;
using Xunit;

namespace Extractor.Tests
{
    public class ConnectionStringBuilderTests
    {
        [Fact]
        public void OracleBuilderFillsPlaceholdersAndAppendsTheRest()
        {
            var settings = new Dictionary<string, string> { { "sid", "ORCL" }, { "HOST", "127.0.0.1" }, { "User Id", "scott" } };
            var builder = new OracleDirectConnectionStringBuilder();

            builder.SetProperties("Data Source=(HOST=${HOST})(CONNECT_DATA=(${SID_SERVICENAME}=${SID_SERVICENAME_VALUE}))", settings);

            Assert.Equal("Data Source=(HOST=127.0.0.1)(CONNECT_DATA=(SID=ORCL));User Id=scott", builder.ConnectionString);
            Assert.Equal("ORCL", builder.SID);
            // The count shows that SetProperties leaves the caller's dictionary at its three
            // entries.
            Assert.Equal(3, settings.Count);
        }
    }
}
