/*
 * Checks that DictionaryDataReader yields each dictionary row in order and then false, that its
 * typed getters convert the stored text, and that a command created from DictionaryConnection
 * returns rows.
 */
using System.Collections.Generic;
using System.Linq;
using SOLDERA.Common.ADO.DictionaryADO;
using Xunit;

namespace Extractor.Tests
{
    public class DictionaryADOTests
    {
        [Fact]
        public void ReadersReturnEveryRowThenFalse()
        {
            var given = new DictionaryDataReader(new[] { "1", "2", "3" }.Select(v => new Dictionary<string, string> { { "a", v } }).ToArray());
            var read = new List<string>();
            while (given.Read()) read.Add((string)given["a"]);
            Assert.Equal(new[] { "1", "2", "3" }, read);
            // Typed getters read the text they hold.
            var rows = new DictionaryDataReader(new[] { "7", "8" }.Select(v => new Dictionary<string, string> { { "a", v } }).ToArray());
            rows.Read();
            Assert.Equal("7", rows.GetString(0));
            Assert.Equal(7, rows.GetInt32(0));

            // No dictionaries are given to this command, so the three rows asserted below come
            // from the command text alone: TOP 3 on column a gives a1, a2 and a3.
            var command = new DictionaryConnection { ConnectionString = "Database=csv" }.CreateCommand();
            command.CommandText = "SELECT TOP 3 a FROM t";
            read.Clear();
            using (var generated = command.ExecuteReader())
                while (generated.Read()) read.Add((string)generated["a"]);
            Assert.Equal(new[] { "a1", "a2", "a3" }, read);
        }
    }
}
