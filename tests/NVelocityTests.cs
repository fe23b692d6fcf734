using System.Collections.Generic;
using System.IO;
using NVelocity;
using NVelocity.App;
using Xunit;

namespace Extractor.Tests
{
    public class NVelocityTests
    {
        public class Helper
        {
            public string Join(string a, int b) { return a + "-" + b; }
        }

        [Fact]
        public void EvaluatesSetIfForeachAndMethodCalls()
        {
            VelocityEngine velocity = new VelocityEngine();
            velocity.Init();
            VelocityContext context = new VelocityContext();
            context.Put("Util", new Helper());
            context.Put("tables", new List<string> { "A", "B", "C" });
            StringWriter writer = new StringWriter();
            string template =
                "## comment line\n" +
                "#set($limit = 2)\n" +
                "<tables>\n" +
                "#foreach ($t in $tables)\n" +
                "  #if($velocityCount < $limit)\n" +
                "  <t name=\"$Util.Join($t, $velocityCount)\"/>\n" +
                "  #elseif($t == \"B\" && !$missing)\n" +
                "  <b>${t}.$t.Length</b>\n" +
                "  #else\n" +
                "  <last>$missing$!missing</last>\n" +
                "  #end\n" +
                "#end\n" +
                "</tables>#* block *#\n";

            Assert.True(velocity.Evaluate(context, writer, "test", template));
            Assert.Equal(
                "<tables>\n  <t name=\"A-1\"/>\n  <b>B.1</b>\n  <last>$missing</last>\n</tables>\n",
                writer.ToString());
        }
    }
}
