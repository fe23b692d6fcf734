/*
 * Wires TORLENOXmlAdapter's document and applicationdata adapters to SQL callbacks and registers
 * them with XmlAdapter's own adapters under the names used in
 * Test_AdapterExpressionMap_BaselineConfigs. It then runs the conversion with the TORLENO reader
 * and writer settings and the TORLENO type map. The shared AdapterOperand starts with an empty
 * SourceStatus; the document adapter must fill @getHostID in it before the applicationdata adapter
 * reads that key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace SOLDERA.API.TORLENO.XSFxmlModification
{
    /// <summary>
    /// Not a test-framework class. Test_MultiInputMultiOutput_TORLENOConfigs passes inputFolder_xml
    /// and outputFolder_TORLENO under XmlAdapterTestCases to Xml2Xml, using a local NORMALIZE
    /// database.
    /// </summary>
    public static class TORLENOXmlAdapterUnitTest1
    {
        #region Test Code

        private static String GetCasePath()
        {
            var path = Assembly.GetExecutingAssembly().Location;
            // Combining with "..\" goes up from the assembly file itself, so bin\a.dll resolves to
            // bin\SOLDERA.API.TORLENO\XSFxmlModification\XmlAdapterTestCases.
            var p = System.IO.Path.Combine(System.IO.Path.Combine(path, "..\\"), "SOLDERA.API.TORLENO\\XSFxmlModification\\XmlAdapterTestCases");
            return p;
        }

        /// <summary>
        /// Directory.CreateDirectory also creates any missing parent folders.
        /// </summary>
        public static void CreateNewFolder(String path)
        {
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);
        }

        public static void Test_MultiInputMultiOutput_TORLENOConfigs()
        {
            // This query has no in(@hostIdList) text, so FetchAppDataTable passes it on unchanged,
            // and the @hostId parameter receives the fixed "0" that FetchAppDataTable supplies.
            // The HOST_ID column of the result then decides which host each row is cached under.
            var hardwareDataCmdTemplate = @"SELECT DISTINCT
      DISC_GUID.GUID+'.xsf' as FILENAME,
      MATCH_HOST_SW_PROD.HOST_ID,
      MATCH_HOST_SW_PROD.CAT_VERSION as version,
      CASE MATCH_HOST_SW_PROD.CAT_LICENSABLE WHEN 'yes' THEN 'Commercial' WHEN 'no' THEN 'Free' ELSE 'Unknown' END as commercial,
      MATCH_HOST_SW_PROD.CAT_VERSION_GROUP as release,
      CASE WHEN ISNULL(CAT_SW_PRODUCT.NFAMILY,0)=1 THEN MATCH_HOST_SW_PROD.CAT_PRODUCT_FAMILY+' '+MATCH_HOST_SW_PROD.CAT_PRODUCT_NAME ELSE MATCH_HOST_SW_PROD.CAT_PRODUCT_NAME END as name,
      MATCH_HOST_SW_PROD.CAT_MANUFACTURER as publisher,
      '&lt;neutral&gt;' as language,
      '&lt;generic&gt;' as os,

--      COALESCE(UNSPSC1.Name, UNSPSC2.Name) as type,
--      COALESCE(UNSPSC1.[Application Type ID], UNSPSC2.[Application Type ID]) as typeid,
'type' as type,
0 as typeid,

      COALESCE(MATCH_HOST_SW_PROD.CAT_SW_RELEASE_ID, MATCH_HOST_SW_PROD.CAT_SW_EDITION_ID, MATCH_HOST_SW_PROD.CAT_SW_VERSION_ID, MATCH_HOST_SW_PROD.CAT_SW_PRODUCT_ID) as versionid,
      MATCH_HOST_SW_PROD.CAT_COMPONENT as component,
      MATCH_HOST_SW_PROD.CAT_EDITION as edition,
      MATCH_HOST_SW_PROD.CAT_PATCHLEVEL as servicepack,
      CASE WHEN SUITE_ID>-1 THEN 1 ELSE 0 END as issuitecomp,
      SUBSTRING(CONVERT(varchar,CAT_SW_REL_LIFECYCLE.END_OF_LIFE,20),1,10) as endoflife,
      SUBSTRING(CONVERT(varchar,CAT_SW_REL_LIFECYCLE.OBSOLETE,20),1,10) as obsolete
FROM soldera_publish.dbo.MATCH_HOST_SW_PROD
INNER JOIN soldera_publish.dbo.DISC_GUID    ON  DISC_GUID.TASK_ID=MATCH_HOST_SW_PROD.TASK_ID
                                    AND DISC_GUID.HOST_ID=MATCH_HOST_SW_PROD.HOST_ID
INNER JOIN soldera_publish.dbo.CAT_SW_PRODUCT ON CAT_SW_PRODUCT.CAT_SW_PRODUCT_ID=MATCH_HOST_SW_PROD.CAT_SW_PRODUCT_ID
LEFT JOIN soldera_publish.dbo.CAT_SW_REL_LIFECYCLE ON CAT_SW_REL_LIFECYCLE.CAT_SW_REL_LIFECYCLE_ID=MATCH_HOST_SW_PROD.CAT_SW_RELEASE_ID
INNER JOIN soldera_publish.dbo.CAT_TAXONOMY2012 ON CAT_TAXONOMY2012.CAT_TAXONOMY2012_ID=MATCH_HOST_SW_PROD.CAT_TAXONOMY2012_ID
INNER JOIN soldera_publish.dbo.CAT_TAXONOMY2012 TAX1 ON TAX1.CAT_TAXONOMY2012_ID=CAT_TAXONOMY2012.CAT_TAXONOMY2012_PARENT_ID

--LEFT JOIN soldera_publish.dbo.HP_UNSPSC UNSPSC1 ON  UNSPSC1.[SOLDERA Taxonomy ID]=CAT_TAXONOMY2012.CAT_TAXONOMY2012_ID
--                                          AND UNSPSC1.[Default]=1
--LEFT JOIN soldera_publish.dbo.HP_UNSPSC UNSPSC2 ON  UNSPSC2.[SOLDERA Taxonomy ID]=CAT_TAXONOMY2012.CAT_TAXONOMY2012_PARENT_ID
--                                          AND UNSPSC2.[Default]=1 
                             
WHERE soldera_publish.dbo.MATCH_HOST_SW_PROD.INVENTORY_ID=138490060
and soldera_publish.dbo.MATCH_HOST_SW_PROD.host_id=@hostId";
            var applicationCmdTemplate = @"
<![CDATA[
SELECT DISTINCT
      '.xsf' as FILENAME,
      0 as HOST_ID,
      'version' as version,
      'Commercial' as commercial,
      'release' as release,
      'name' as name,
      'publisher' as publisher,
      'language' as language,
      'os' as os,
      'type' as type,
      0 as typeid,
      0 as versionid,
      'component' as component,
      'edition' as edition,
      'servicepack' as servicepack,
      0 as issuitecomp,
      'endoflife' as endoflife,
      'obsolete' as obsolete
    ]]>";
            // BuildAppOutputScope fills each #column# placeholder from the matching result column
            // of each row; releaseid is always written empty.
            var applicationXmlTemplate = @"<application
version=""#version#""
commercial=""#commercial#""
release=""#release#""
name=""#name#""
publisher=""#publisher#""
language=""#language#""
os=""#os#""
type=""#type#""
typeid=""#typeid#""
versionid=""#versionid#""
releaseid=""""
component=""#component#""
edition=""#edition#""
servicepack=""#servicepack#""
issuitecomp=""#issuitecomp#""
endoflife=""#endoflife#""
obsolete=""#obsolete#""
/>";

            // The same dictionary serves both as the map from element name to adapter expression
            // given to FactorAdapterMap and as the context's ExpressionMap.
            var baselineConfigs = Test_AdapterExpressionMap_BaselineConfigs;

            // Each key here must equal the first word of an expression map value.
            // TestDocumentAdapter and TestReplaceApplicationdataAdapter come from the TORLENO
            // factories; the other entries are XmlAdapter's own adapters.
            var testAdapterMap_XsfConfigs_Input = XmlAdapter.FactorAdapterMap(Test_AdapterExpressionMap_BaselineConfigs, new Dictionary<String,XmlAdapter.NodeAdapter>() {
                    {"TestDocumentAdapter",TORLENOXmlAdapter.FactorTORLENODocumentAdapter(
                        @"select HOST_ID from soldera_publish.dbo.DISC_GUID where GUID=@GUID",
                        (hostIdCmdTemplate,guid)=>{
                            // Opens a new connection for each lookup; the document adapter's
                            // delegate calls this only when @hostID is absent from SourceStatus.
                            using(var con = new SqlConnection(@"Data Source=(local);Initial Catalog=NORMALIZE;Integrated Security=SSPI;"))
                            {
                                con.Open();
                                using(var cmd = con.CreateCommand())
                                {
                                    cmd.CommandText = hostIdCmdTemplate;
                                    cmd.Parameters.AddWithValue("@GUID",guid);
                                    // ExecuteScalar returns null when no row matches, which
                                    // becomes "0". A NULL HOST_ID comes back as DBNull, whose text
                                    // is "", and FetchAppDataTable also reads "" as host block 0.
                                    return (cmd.ExecuteScalar() ?? "0").ToString();
                                }
                            }
                        }
                    )},
                    {"ReplaceElementNameAdapter",XmlAdapter.ReplaceElementNameAdapter},
                    {"SkipElementAndInnerAdapter",XmlAdapter.SkipElementAndInnerAdapter},
                    
                    {"TestReplaceApplicationdataAdapter",TORLENOXmlAdapter.FactorTORLENOAppdataAdapter(hardwareDataCmdTemplate, applicationXmlTemplate,
                        (appCmdTemplate,hostId)=>{
                            // A new DataTable is filled on each call. FetchAppDataTable calls this
                            // once per block of 100 host ids and caches the split result, so hosts
                            // in an already fetched block cause no query.
                            using(var con = new SqlConnection(@"Data Source=(local);Initial Catalog=NORMALIZE;Integrated Security=SSPI;"))
                            {
                                con.Open();
                                using(var cmd = con.CreateCommand())
                                {
                                    cmd.CommandText =appCmdTemplate;
                                    cmd.Parameters.AddWithValue("@hostId",hostId);
                                    var dt = new DataTable();
                                    var adapter = new SqlDataAdapter(cmd);
                                    adapter.Fill(dt);
                                    return dt;
                                }
                            }
                    })},
                    {"ReplaceElementTextAdapter",XmlAdapter.ReplaceElementTextAdapter},
                    {"ReplaceElementTextWithStatusAdapter",XmlAdapter.ReplaceElementTextWithStatusAdapter}
            });

            // Resolved relative to the executing assembly, so the input and output folders sit
            // beside the build output.
            var currentPath = GetCasePath();
            // Only the output folder is created here.
            CreateNewFolder(Path.Combine(currentPath, "outputFolder_TORLENO"));
            var xsfXsfInputFolder = Path.Combine(currentPath, "inputFolder_xml");
            var xsfOutputFolder = Path.Combine(currentPath, "outputFolder_TORLENO");
            // The TORLENO writer settings use UpperCaseUTF8Encoding.UpperCaseUTF8 instead of the
            // default encoding.
            Func<XmlReaderSettings> factorReaderSettings = TORLENOXmlAdapter.FactorXmlReaderSettings;
            Func<XmlWriterSettings> factorWriterSettings = TORLENOXmlAdapter.FactorXmlWriterSettings;
            // The TORLENO adapters keep @getHostID and @RowMapByVersionId in the SourceStatus of
            // the operand they receive; this dictionary starts that state out empty for the run.
            var ctx = new AdapterOperand() {SourceStatus = new Dictionary<string, object>(),
                ExpressionMap = baselineConfigs};
            // The type map from TORLENOXmlAdapter escapes text itself before writing it raw.
            XmlAdapter.Xml2Xml(
                xsfXsfInputFolder,
                null,
                xsfOutputFolder,
                factorReaderSettings,
                factorWriterSettings,
                ctx,
                testAdapterMap_XsfConfigs_Input,
                TORLENOXmlAdapter.TORLENOAdapterMapByRoute,
                TORLENOXmlAdapter.TORLENOAdapterMapByType
            );
        }

        /// <summary>
        /// Keys are element names. The first word of each value names an adapter registered in
        /// Test_MultiInputMultiOutput_TORLENOConfigs.
        /// </summary>
        public static readonly IDictionary<String, String> Test_AdapterExpressionMap_BaselineConfigs = new Dictionary<String, String>()
                {
                    {"xml","TestDocumentAdapter"},
                    {"filedata","SkipElementAndInnerAdapter"},
                    {"storedfiles","SkipElementAndInnerAdapter"},
                    {"applicationdata","TestReplaceApplicationdataAdapter"},
                    {"users","SkipElementAndInnerAdapter"},
                    {"applicationusage","SkipElementAndInnerAdapter"},
                    {"hwUserData","SkipElementAndInnerAdapter"},
                    {"hwAssetDeviceType","SkipElementAndInnerAdapter"},
                    {"hwAssetUserFullName","SkipElementAndInnerAdapter"},
                    {"cfgStoredFiles","SkipElementAndInnerAdapter"},
                    {"hardwaredata","ReplaceElementNameAdapter HWD"},
                    {"hwAssetTag","ReplaceElementTextWithStatusAdapter ACME000{0} @hostID"},
                    {"hwIPHostName","ReplaceElementTextWithStatusAdapter ACME000{0} @hostID"},
                    {"hwIPDomain","ReplaceElementTextAdapter ACMEDOMAIN.COM"},
                    {"hwNICDNSPrimarySuffix","ReplaceElementTextAdapter ACMEDOMAIN.COM"},
                    {"hwNICIPAddressDNSNames","ReplaceElementTextWithStatusAdapter ACME000{0}.ACMEDOMAIN.COM @hostID"},
                    {"hwNICDNSName","ReplaceElementTextWithStatusAdapter ACME000{0}.ACMEDOMAIN.COM @hostID"},
                    {"processedscanfile","ReplaceElementTextWithStatusAdapter ACME000{0} @hostID"},
                    {"hwLocalMachineID","ReplaceElementTextWithStatusAdapter ACME000{0} @hostID"},

                };
        #endregion 
    }
}
