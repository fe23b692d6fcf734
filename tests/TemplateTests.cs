/*
 * Renders a Velocity-style template through ExtractorConsole, with -TC naming the template, -F the
 * output file and -TJ a JSON of placeholder values, and checks the written config. The constructor
 * writes a subscription list, a relation list and a template into a per-test temp folder, which
 * Dispose deletes. @name@ placeholders are filled from the JSON, and @root_folder@ leads to that
 * folder. The $JsonUtil, $CfgUtil and $XMLUtil helpers build table lists, column lists and join
 * clauses. A placeholder with no value makes RunCmd throw before any file is written.
 */
using System;
using System.IO;
using soldera.Extractor;
using Xunit;

namespace Extractor.Tests
{
    /// <summary>
    /// A config written from a template (-TC/-F/-TJ) with the VMUtil helpers.
    /// </summary>
    public class TemplateTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "TemplateTests_" + Guid.NewGuid().ToString("N"));

        public TemplateTests()
        {
            Directory.CreateDirectory(dir);
            // orders and Orders differ only in case; the expected output merges them into one
            // upper-case ORDERS table with both columns.
            File.WriteAllText(Path.Combine(dir, "subscription.json"),
                "[{\"TABLE_NAME\":\"orders\",\"COLUMN_NAME\":\"order_id\"},{\"TABLE_NAME\":\"Orders\",\"COLUMN_NAME\":\"cust_id\"},{\"TABLE_NAME\":\"customers\",\"COLUMN_NAME\":\"cust_id\"}]");
            // CUSTOMERS is a root with PARENT_ID -1, and ORDERS is its child through ID 1, with
            // CUST_ID as the customer key.
            File.WriteAllText(Path.Combine(dir, "relation.json"),
                "[{\"ID\":1,\"TABLE_NAME\":\"CUSTOMERS\",\"PK_NAME\":\"CUST_ID\",\"PARENT_ID\":-1,\"ACTIVE\":\"Y\"},{\"ID\":2,\"TABLE_NAME\":\"ORDERS\",\"PK_NAME\":\"ORDER_ID\",\"PARENT_ID\":1,\"ACTIVE\":\"Y\"}]");
            // The ## line is a template comment and does not reach the output.
            File.WriteAllText(Path.Combine(dir, "template.vm"),
                "## config for @customer@\n" +
                "#set($subs = $JsonUtil.GetSubscriptionList(\"@root_folder@/subscription.json\"))\n" +
                "#set($rels = $JsonUtil.GetFilterRelationList(\"@root_folder@\", \"relation.json\"))\n" +
                "<Task Name=\"$XMLUtil.Escape(\"@customer@\")\">\n" +
                "#if($CfgUtil.IsStart(\"@is_trial@\", \"t\"))\n" +
                "  <Limit Rows=\"$CfgUtil.GetInt(\"100\")\"/>\n" +
                "#end\n" +
                "#foreach($t in $JsonUtil.DistinctTables($subs))\n" +
                "  <Table Name=\"$t\" Columns=\"$JsonUtil.GetColumnsOfTable($subs, $t)\" Join=\"$CfgUtil.BuildFilterWithRel(\"t\", $t, \"\", \"\", $rels, false)\"/>\n" +
                "#end\n" +
                "</Task>\n");
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private int Run(string json)
        {
            return ExtractorConsole.RunCmd(new[] { "-TC", Path.Combine(dir, "template.vm"), "-F", Path.Combine(dir, "out.config"), "-TJ", json });
        }

        [Fact]
        public void TemplateWritesTheConfig()
        {
            // is_trial is true, which starts with t, so the Limit line is written; A&B comes out
            // escaped as A&amp;B.
            Assert.Equal(0, Run("{\"customer\":\"A&B\",\"is_trial\":\"true\"}"));

            // Each column list starts with '-1' followed by the upper-cased columns, and tables
            // keep first-seen order. ORDERS joins its parent CUSTOMERS as a1 on the parent key
            // CUST_ID, while CUSTOMERS has no parent and an empty Join.
            Assert.Equal(new[] { "<Task Name=\"A&amp;B\">",
                                 "  <Limit Rows=\"100\"/>",
                                 "  <Table Name=\"ORDERS\" Columns=\"'-1','ORDER_ID','CUST_ID'\" Join=\" inner join CUSTOMERS a1 on a1.CUST_ID=t.CUST_ID \"/>",
                                 "  <Table Name=\"CUSTOMERS\" Columns=\"'-1','CUST_ID'\" Join=\"\"/>",
                                 "</Task>" },
                         File.ReadAllText(Path.Combine(dir, "out.config")).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void LeftJoinDeclaresEachAliasBeforeTheNextJoinNamesIt()
        {
            // A chain of three: O's parent is C (ID 2) and C's parent is R (ID 1).
            File.WriteAllText(Path.Combine(dir, "relation.json"),
                "[{\"ID\":1,\"TABLE_NAME\":\"R\",\"PK_NAME\":\"R_ID\",\"PARENT_ID\":-1,\"ACTIVE\":\"Y\"},{\"ID\":2,\"TABLE_NAME\":\"C\",\"PK_NAME\":\"C_ID\",\"PARENT_ID\":1,\"ACTIVE\":\"Y\"},{\"ID\":3,\"TABLE_NAME\":\"O\",\"PK_NAME\":\"O_ID\",\"PARENT_ID\":2,\"ACTIVE\":\"Y\"}]");
            File.WriteAllText(Path.Combine(dir, "template.vm"),
                "#set($rels = $JsonUtil.GetFilterRelationList(\"@root_folder@\", \"relation.json\"))\n$CfgUtil.BuildFilterWithRel(\"t\", \"O\", \"\", \"\", $rels, true)");

            Assert.Equal(0, Run("{}"));

            // From O, the nearer parent C gets alias a2 and joins t on C_ID, then R as a1 joins a2
            // on R_ID, so each alias is declared before a later join uses it.
            Assert.Equal(" left join C a2 on a2.C_ID=t.C_ID  left join R a1 on a1.R_ID=a2.R_ID ", File.ReadAllText(Path.Combine(dir, "out.config")));
        }

        [Fact]
        public void MissingPlaceholderValueIsRefused()
        {
            // is_trial has no value in the JSON, so RunCmd throws instead of returning an exit
            // code, and the message names the missing parameter in brackets.
            var e = Assert.Throws<Exception>(() => Run("{\"customer\":\"A\"}"));

            Assert.Equal("These parameter should be replace=[is_trial]", e.Message);
            Assert.False(File.Exists(Path.Combine(dir, "out.config")));
        }
    }
}
