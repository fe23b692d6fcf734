/*
 * Keeps the SQL and XML text templates and the adapter routing that drive a TORLENO document
 * transformation, and lets them round-trip through XmlSerializer. Each template lives in a plain
 * string field that the serializer skips. A paired XmlNode property, written under the same
 * element name, carries it: on write it builds a node from the string through
 * EncodingHelper.FactorCDATANode, and on read it copies the node's Value back into the string. A
 * static instance holds the built-in values: a host lookup query, a per-host application query, an
 * application element template whose #token# slots match that query's column aliases, a release
 * lookup query, and the adapter mapping in DocumentConfig. A nested static helper writes that
 * instance to an indented XML file in a folder located relative to the executing assembly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Xml.Serialization;
using SOLDERA.API.TORLENO.StatementUp;

namespace SOLDERA.API.TORLENO.XSFTransform
{
    /// <summary>
    /// This class is to help move JSON from the binary to the file level
    /// for maintenance. It is not-strictly needed -- but allows some improvements
    /// to the long term tenability of the JSON aspects.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class TORLENOAdapterTransformConfig
    {
        /*
         * Decorate (Serialization Strategy) With "XmlIgnore" To Opt Out of
         * Serialization for these Properties
         */
        [XmlIgnore]
        public string HostIdCmdTemplate;
        [XmlIgnore]
        public string ApplicationCmdTemplate;
        /// <summary>
        /// Every #name# slot in the built-in element has a column alias of the same name in
        /// ApplicationCmdTemplate, while releaseid is written as an empty literal instead. Some
        /// values are already mapped by the query. For commercial, CAT_LICENSABLE 'yes' gives
        /// Commercial, 'no' gives Free, and anything else, NULL included, gives Unknown. For name,
        /// NFAMILY of 1 gives the family, a space and then the product name; NULL counts as 0 and
        /// gives the product name alone. For issuitecomp, SUITE_ID 0 gives 1, while -1 or NULL
        /// gives 0.
        /// </summary>
        [XmlIgnore]
        public string ApplicationXmlTemplate;
        
        /// <summary>
        /// The built-in release query takes no tokens and no parameters. It returns a fixed two-row
        /// table of versionId and releaseId pairs built from string literals joined with UNION ALL,
        /// so both columns come back as text. Replacing it through a config file lets the pairs
        /// change without rebuilding the assembly.
        /// </summary>
        [XmlIgnore]
        public string ReleaseIdCmdTemplate;


        /// <summary>
        /// This helper property is here to allow us to serialize the above non-serializable
        /// members. In serialization/deserialization, the "Non-Node" member is ignored because
        /// of the XmlIgnore above.
        /// </summary>
        [XmlElement("HostIdCmdTemplate")]
        public XmlNode HostIdCmdTemplateNode
        {
            // XmlSerializer calls this getter when it writes the object, so the current
            // HostIdCmdTemplate string is turned into a node afresh on each serialization. Nothing
            // is cached here: changing the string field is enough to change what gets written.
            get { return EncodingHelper.FactorCDATANode(HostIdCmdTemplate); }
            // On read, only the Value of the node taken from the HostIdCmdTemplate element is
            // kept. The built-in text selects HOST_ID from DISC_GUID by an @GUID parameter and
            // contains the ${PUB_DBO_NAME}$ token, so whoever runs it must supply both.
            set { HostIdCmdTemplate = value.Value; }
        }

        /// <summary>
        /// The element name here is the key a config file is matched by. Changing this string makes
        /// the serializer look for a different element, so files written with the old name would no
        /// longer fill ApplicationCmdTemplate.
        /// </summary>
        [XmlElement("ApplicationCmdTemplate")]
        public XmlNode ApplicationCmdTemplateNode
        {
            // This follows the same pattern as the host template: the long multi-join query goes
            // out through FactorCDATANode each time the object is serialized.
            get { return EncodingHelper.FactorCDATANode(ApplicationCmdTemplate); }
            // Loading a file replaces the entire query text. Any replacement SQL must keep the
            // column aliases that the #tokens# in ApplicationXmlTemplate expect, or those slots
            // will have no matching column.
            set { ApplicationCmdTemplate = value.Value; }
        }

        /// <summary>
        /// The value of this template is itself XML markup with quoted attributes. In the C#
        /// verbatim string the quotes are written doubled, and a hand-edited config file has to
        /// keep the markup inside this element so that the setter can read it as the node's Value.
        /// </summary>
        [XmlElement("ApplicationXmlTemplate")]
        public XmlNode ApplicationXmlTemplateNode
        {
            // As with the other templates, the node is rebuilt from the current string on every
            // serialization pass.
            get { return EncodingHelper.FactorCDATANode(ApplicationXmlTemplate); }
            // Whatever text comes back here replaces the whole element template. Slots the query
            // cannot fill are left as whatever the code that consumes the template does with an
            // unmatched #token#.
            set { ApplicationXmlTemplate = value.Value; }
        }

        /// <summary>
        /// This template is used by the TORLENOUsedAdapter handler, according to the comment on its
        /// default value, to map version ids to release ids.
        /// </summary>
        [XmlElement("ReleaseIdCmdTemplate")]
        public XmlNode ReleaseIdCmdTemplateNode
        {
            // This getter is only called during serialization. The literal versionId and releaseId
            // pairs are written out exactly as they appear in the string.
            get { return EncodingHelper.FactorCDATANode(ReleaseIdCmdTemplate); }
            // A file can swap this lookup for a query against a real table, as long as the result
            // keeps the versionId and releaseId column names.
            set { ReleaseIdCmdTemplate = value.Value; }
        }

        /// <summary>
        /// This is the actual config for the transformation.
        /// 
        /// The transformation is not just this one part of the Config -- but this one part
        /// governs alot of the rest of the transformation.
        /// </summary>
        [XmlElement]
        public DocAdapterTransformConfig DocumentConfig = new DocAdapterTransformConfig();
        /// <summary>
        /// The effective part of the TORLENO Transformation Config 
        /// 
        /// Set to a bvariable -- So that I can use DEBUG to extract it to a formal
        /// XML file when I am ready.
        /// </summary>
        public static readonly TORLENOAdapterTransformConfig TORLENODocAdapterTransformConfig_General = new TORLENOAdapterTransformConfig
        {
            // HostIdCmdTemplate
            // DISC_GUID is stored in the Truth
            HostIdCmdTemplate = 
            @"
select HOST_ID from ${PUB_DBO_NAME}$.dbo.DISC_GUID where GUID=@GUID
",
            // ApplicationCmdTemplate
            // This is the key component of effective data-set up for the transformation.
            // In the future -- it would be preferred to have this accessible for "full-load"
            // exports of software for the Software Recognition Team.
            // 
            // ALSO NOTE: INSTANCE needs to be explicitly called as it is a Restricted/Keyword
            // word for the Transact-SQL Language.
            ApplicationCmdTemplate = 
@"
WITH USAGEDATA(
  INVENTORY_ID,
  TASK_ID,
  DISC_SW_PROD_ID,
  INSTANCE,
  versionid,
  usagedayslastmonth,
  usagedayslastquarter,
  usagedayslastyear,
  usagehourslastmonth,
  usagehourslastquarter,
  usagehourslastyear,
  usagedailyaverage,
  usagedailypeak,
  usagepercent,
  usagedayslastmonthfoc,
  usagedayslastquarterfoc,
  usagedayslastyearfoc,
  usagehourslastmonthfoc,
  usagehourslastquarterfoc,
  usagehourslastyearfoc,
  usagedailyaveragefoc,
  usagedailypeakfoc,
  usagepercentfoc
)
AS (
SELECT DISTINCT
        MATCH_HOST_SW_INSTANCE.INVENTORY_ID,
        MATCH_HOST_SW_INSTANCE.TASK_ID,
        MATCH_HOST_SW_INSTANCE.DISC_SW_PROD_ID,
        MATCH_HOST_SW_INSTANCE.INST_GRP as INSTANCE,
        versionid.versionid as versionid,
        usagedayslastmonth.usagedayslastmonth as usagedayslastmonth,
        usagedayslastquarter.usagedayslastquarter as usagedayslastquarter,
        usagedayslastyear.usagedayslastyear as usagedayslastyear,
        usagehourslastmonth.usagehourslastmonth as usagehourslastmonth,
        usagehourslastquarter.usagehourslastquarter as usagehourslastquarter,
        usagehourslastyear.usagehourslastyear as usagehourslastyear,
        usagedailyaverage.usagedailyaverage as usagedailyaverage,
        usagedailypeak.usagedailypeak as usagedailypeak,
        usagepercent.usagepercent as usagepercent,
        usagedayslastmonthfoc.usagedayslastmonthfoc as usagedayslastmonthfoc,
        usagedayslastquarterfoc.usagedayslastquarterfoc as usagedayslastquarterfoc,
        usagedayslastyearfoc.usagedayslastyearfoc as usagedayslastyearfoc,
        usagehourslastmonthfoc.usagehourslastmonthfoc as usagehourslastmonthfoc,
        usagehourslastquarterfoc.usagehourslastquarterfoc as usagehourslastquarterfoc,
        usagehourslastyearfoc.usagehourslastyearfoc as usagehourslastyearfoc,
        usagedailyaveragefoc.usagedailyaveragefoc as usagedailyaveragefoc,
        usagedailypeakfoc.usagedailypeakfoc as usagedailypeakfoc,
        usagepercentfoc.usagepercentfoc as usagepercentfoc
FROM ${PUB_DBO_NAME}$.dbo.MATCH_HOST_SW_INSTANCE MATCH_HOST_SW_INSTANCE
LEFT JOIN (
  SELECT INVENTORY_ID, TASK_ID, DISC_SW_PROD_ID, INST_GRP, INST_VAL as versionid
  FROM ${PUB_DBO_NAME}$.dbo.MATCH_HOST_SW_INSTANCE MATCH_HOST_SW_INSTANCE
  WHERE INST_KEY='versionid' AND INVENTORY_ID=${INVENTORY_ID}$ AND TASK_ID=${TASK_ID}$
)versionid  ON  versionid.INVENTORY_ID=MATCH_HOST_SW_INSTANCE.INVENTORY_ID
      AND versionid.TASK_ID=MATCH_HOST_SW_INSTANCE.TASK_ID
      AND versionid.DISC_SW_PROD_ID=MATCH_HOST_SW_INSTANCE.DISC_SW_PROD_ID
      AND versionid.INST_GRP=MATCH_HOST_SW_INSTANCE.INST_GRP
LEFT JOIN (
  SELECT INVENTORY_ID, TASK_ID, DISC_SW_PROD_ID, INST_GRP, INST_VAL as usagedayslastmonth
  FROM ${PUB_DBO_NAME}$.dbo.MATCH_HOST_SW_INSTANCE MATCH_HOST_SW_INSTANCE
  WHERE INST_KEY='usagedayslastmonth' AND INVENTORY_ID=${INVENTORY_ID}$ AND TASK_ID=${TASK_ID}$
)usagedayslastmonth ON  usagedayslastmonth.INVENTORY_ID=MATCH_HOST_SW_INSTANCE.INVENTORY_ID
          AND usagedayslastmonth.TASK_ID=MATCH_HOST_SW_INSTANCE.TASK_ID
          AND usagedayslastmonth.DISC_SW_PROD_ID=MATCH_HOST_SW_INSTANCE.DISC_SW_PROD_ID
          AND usagedayslastmonth.INST_GRP=MATCH_HOST_SW_INSTANCE.INST_GRP
LEFT JOIN (
  SELECT INVENTORY_ID, TASK_ID, DISC_SW_PROD_ID, INST_GRP, INST_VAL as usagedayslastquarter
  FROM ${PUB_DBO_NAME}$.dbo.MATCH_HOST_SW_INSTANCE MATCH_HOST_SW_INSTANCE
  WHERE INST_KEY='usagedayslastquarter' AND INVENTORY_ID=${INVENTORY_ID}$ AND TASK_ID=${TASK_ID}$
)usagedayslastquarter  ON  usagedayslastquarter.INVENTORY_ID=MATCH_HOST_SW_INSTANCE.INVENTORY_ID
            AND usagedayslastquarter.TASK_ID=MATCH_HOST_SW_INSTANCE.TASK_ID
            AND usagedayslastquarter.DISC_SW_PROD_ID=MATCH_HOST_SW_INSTANCE.DISC_SW_PROD_ID
            AND usagedayslastquarter.INST_GRP=MATCH_HOST_SW_INSTANCE.INST_GRP
LEFT JOIN (
  SELECT INVENTORY_ID, TASK_ID, DISC_SW_PROD_ID, INST_GRP, INST_VAL as usagedayslastyear
  FROM ${PUB_DBO_NAME}$.dbo.MATCH_HOST_SW_INSTANCE MATCH_HOST_SW_INSTANCE
  WHERE INST_KEY='usagedayslastyear' AND INVENTORY_ID=${INVENTORY_ID}$ AND TASK_ID=${TASK_ID}$
)usagedayslastyear  ON  usagedayslastyear.INVENTORY_ID=MATCH_HOST_SW_INSTANCE.INVENTORY_ID
          AND usagedayslastyear.TASK_ID=MATCH_HOST_SW_INSTANCE.TASK_ID
          AND usagedayslastyear.DISC_SW_PROD_ID=MATCH_HOST_SW_INSTANCE.DISC_SW_PROD_ID
          AND usagedayslastyear.INST_GRP=MATCH_HOST_SW_INSTANCE.INST_GRP
LEFT JOIN (
  SELECT INVENTORY_ID, TASK_ID, DISC_SW_PROD_ID, INST_GRP, INST_VAL as usagehourslastmonth
  FROM ${PUB_DBO_NAME}$.dbo.MATCH_HOST_SW_INSTANCE MATCH_HOST_SW_INSTANCE
  WHERE INST_KEY='usagehourslastmonth' AND INVENTORY_ID=${INVENTORY_ID}$ AND TASK_ID=${TASK_ID}$
)usagehourslastmonth  ON  usagehourslastmonth.INVENTORY_ID=MATCH_HOST_SW_INSTANCE.INVENTORY_ID
            AND usagehourslastmonth.TASK_ID=MATCH_HOST_SW_INSTANCE.TASK_ID
            AND usagehourslastmonth.DISC_SW_PROD_ID=MATCH_HOST_SW_INSTANCE.DISC_SW_PROD_ID
            AND usagehourslastmonth.INST_GRP=MATCH_HOST_SW_INSTANCE.INST_GRP       
LEFT JOIN (
  SELECT INVENTORY_ID, TASK_ID, DISC_SW_PROD_ID, INST_GRP, INST_VAL as usagehourslastquarter
  FROM ${PUB_DBO_NAME}$.dbo.MATCH_HOST_SW_INSTANCE MATCH_HOST_SW_INSTANCE
  WHERE INST_KEY='usagehourslastquarter' AND INVENTORY_ID=${INVENTORY_ID}$ AND TASK_ID=${TASK_ID}$
)usagehourslastquarter  ON  usagehourslastquarter.INVENTORY_ID=MATCH_HOST_SW_INSTANCE.INVENTORY_ID
            AND usagehourslastquarter.TASK_ID=MATCH_HOST_SW_INSTANCE.TASK_ID
            AND usagehourslastquarter.DISC_SW_PROD_ID=MATCH_HOST_SW_INSTANCE.DISC_SW_PROD_ID
            AND usagehourslastquarter.INST_GRP=MATCH_HOST_SW_INSTANCE.INST_GRP
LEFT JOIN (
  SELECT INVENTORY_ID, TASK_ID, DISC_SW_PROD_ID, INST_GRP, INST_VAL as usagehourslastyear
  FROM ${PUB_DBO_NAME}$.dbo.MATCH_HOST_SW_INSTANCE MATCH_HOST_SW_INSTANCE
  WHERE INST_KEY='usagehourslastyear' AND INVENTORY_ID=${INVENTORY_ID}$ AND TASK_ID=${TASK_ID}$
)usagehourslastyear  ON  usagehourslastyear.INVENTORY_ID=MATCH_HOST_SW_INSTANCE.INVENTORY_ID
          AND usagehourslastyear.TASK_ID=MATCH_HOST_SW_INSTANCE.TASK_ID
          AND usagehourslastyear.DISC_SW_PROD_ID=MATCH_HOST_SW_INSTANCE.DISC_SW_PROD_ID
          AND usagehourslastyear.INST_GRP=MATCH_HOST_SW_INSTANCE.INST_GRP
LEFT JOIN (
  SELECT INVENTORY_ID, TASK_ID, DISC_SW_PROD_ID, INST_GRP, INST_VAL as usagedailyaverage
  FROM ${PUB_DBO_NAME}$.dbo.MATCH_HOST_SW_INSTANCE MATCH_HOST_SW_INSTANCE
  WHERE INST_KEY='usagedailyaverage' AND INVENTORY_ID=${INVENTORY_ID}$ AND TASK_ID=${TASK_ID}$
)usagedailyaverage  ON  usagedailyaverage.INVENTORY_ID=MATCH_HOST_SW_INSTANCE.INVENTORY_ID
          AND usagedailyaverage.TASK_ID=MATCH_HOST_SW_INSTANCE.TASK_ID
          AND usagedailyaverage.DISC_SW_PROD_ID=MATCH_HOST_SW_INSTANCE.DISC_SW_PROD_ID
          AND usagedailyaverage.INST_GRP=MATCH_HOST_SW_INSTANCE.INST_GRP
LEFT JOIN (
  SELECT INVENTORY_ID, TASK_ID, DISC_SW_PROD_ID, INST_GRP, INST_VAL as usagedailypeak
  FROM ${PUB_DBO_NAME}$.dbo.MATCH_HOST_SW_INSTANCE MATCH_HOST_SW_INSTANCE
  WHERE INST_KEY='usagedailypeak' AND INVENTORY_ID=${INVENTORY_ID}$ AND TASK_ID=${TASK_ID}$
)usagedailypeak  ON  usagedailypeak.INVENTORY_ID=MATCH_HOST_SW_INSTANCE.INVENTORY_ID
        AND usagedailypeak.TASK_ID=MATCH_HOST_SW_INSTANCE.TASK_ID
        AND usagedailypeak.DISC_SW_PROD_ID=MATCH_HOST_SW_INSTANCE.DISC_SW_PROD_ID
        AND usagedailypeak.INST_GRP=MATCH_HOST_SW_INSTANCE.INST_GRP                 
LEFT JOIN (
  SELECT INVENTORY_ID, TASK_ID, DISC_SW_PROD_ID, INST_GRP, INST_VAL as usagepercent
  FROM ${PUB_DBO_NAME}$.dbo.MATCH_HOST_SW_INSTANCE MATCH_HOST_SW_INSTANCE
  WHERE INST_KEY='usagepercent' AND INVENTORY_ID=${INVENTORY_ID}$ AND TASK_ID=${TASK_ID}$
)usagepercent  ON  usagepercent.INVENTORY_ID=MATCH_HOST_SW_INSTANCE.INVENTORY_ID
        AND usagepercent.TASK_ID=MATCH_HOST_SW_INSTANCE.TASK_ID
        AND usagepercent.DISC_SW_PROD_ID=MATCH_HOST_SW_INSTANCE.DISC_SW_PROD_ID
        AND usagepercent.INST_GRP=MATCH_HOST_SW_INSTANCE.INST_GRP 
LEFT JOIN (
  SELECT INVENTORY_ID, TASK_ID, DISC_SW_PROD_ID, INST_GRP, INST_VAL as usagedayslastmonthfoc
  FROM ${PUB_DBO_NAME}$.dbo.MATCH_HOST_SW_INSTANCE MATCH_HOST_SW_INSTANCE
  WHERE INST_KEY='usagedayslastmonthfoc' AND INVENTORY_ID=${INVENTORY_ID}$ AND TASK_ID=${TASK_ID}$
)usagedayslastmonthfoc  ON  usagedayslastmonthfoc.INVENTORY_ID=MATCH_HOST_SW_INSTANCE.INVENTORY_ID
            AND usagedayslastmonthfoc.TASK_ID=MATCH_HOST_SW_INSTANCE.TASK_ID
            AND usagedayslastmonthfoc.DISC_SW_PROD_ID=MATCH_HOST_SW_INSTANCE.DISC_SW_PROD_ID
            AND usagedayslastmonthfoc.INST_GRP=MATCH_HOST_SW_INSTANCE.INST_GRP 
LEFT JOIN (
  SELECT INVENTORY_ID, TASK_ID, DISC_SW_PROD_ID, INST_GRP, INST_VAL as usagedayslastquarterfoc
  FROM ${PUB_DBO_NAME}$.dbo.MATCH_HOST_SW_INSTANCE MATCH_HOST_SW_INSTANCE
  WHERE INST_KEY='usagedayslastquarterfoc' AND INVENTORY_ID=${INVENTORY_ID}$ AND TASK_ID=${TASK_ID}$
)usagedayslastquarterfoc  ON  usagedayslastquarterfoc.INVENTORY_ID=MATCH_HOST_SW_INSTANCE.INVENTORY_ID
              AND usagedayslastquarterfoc.TASK_ID=MATCH_HOST_SW_INSTANCE.TASK_ID
              AND usagedayslastquarterfoc.DISC_SW_PROD_ID=MATCH_HOST_SW_INSTANCE.DISC_SW_PROD_ID
              AND usagedayslastquarterfoc.INST_GRP=MATCH_HOST_SW_INSTANCE.INST_GRP
LEFT JOIN (
  SELECT INVENTORY_ID, TASK_ID, DISC_SW_PROD_ID, INST_GRP, INST_VAL as usagedayslastyearfoc
  FROM ${PUB_DBO_NAME}$.dbo.MATCH_HOST_SW_INSTANCE MATCH_HOST_SW_INSTANCE
  WHERE INST_KEY='usagedayslastyearfoc' AND INVENTORY_ID=${INVENTORY_ID}$ AND TASK_ID=${TASK_ID}$
)usagedayslastyearfoc  ON  usagedayslastyearfoc.INVENTORY_ID=MATCH_HOST_SW_INSTANCE.INVENTORY_ID
            AND usagedayslastyearfoc.TASK_ID=MATCH_HOST_SW_INSTANCE.TASK_ID
            AND usagedayslastyearfoc.DISC_SW_PROD_ID=MATCH_HOST_SW_INSTANCE.DISC_SW_PROD_ID
            AND usagedayslastyearfoc.INST_GRP=MATCH_HOST_SW_INSTANCE.INST_GRP
LEFT JOIN (
  SELECT INVENTORY_ID, TASK_ID, DISC_SW_PROD_ID, INST_GRP, INST_VAL as usagehourslastmonthfoc
  FROM ${PUB_DBO_NAME}$.dbo.MATCH_HOST_SW_INSTANCE MATCH_HOST_SW_INSTANCE
  WHERE INST_KEY='usagehourslastmonthfoc' AND INVENTORY_ID=${INVENTORY_ID}$ AND TASK_ID=${TASK_ID}$
)usagehourslastmonthfoc  ON  usagehourslastmonthfoc.INVENTORY_ID=MATCH_HOST_SW_INSTANCE.INVENTORY_ID
            AND usagehourslastmonthfoc.TASK_ID=MATCH_HOST_SW_INSTANCE.TASK_ID
            AND usagehourslastmonthfoc.DISC_SW_PROD_ID=MATCH_HOST_SW_INSTANCE.DISC_SW_PROD_ID
            AND usagehourslastmonthfoc.INST_GRP=MATCH_HOST_SW_INSTANCE.INST_GRP           
LEFT JOIN (
  SELECT INVENTORY_ID, TASK_ID, DISC_SW_PROD_ID, INST_GRP, INST_VAL as usagehourslastquarterfoc
  FROM ${PUB_DBO_NAME}$.dbo.MATCH_HOST_SW_INSTANCE MATCH_HOST_SW_INSTANCE
  WHERE INST_KEY='usagehourslastquarterfoc' AND INVENTORY_ID=${INVENTORY_ID}$ AND TASK_ID=${TASK_ID}$
)usagehourslastquarterfoc  ON  usagehourslastquarterfoc.INVENTORY_ID=MATCH_HOST_SW_INSTANCE.INVENTORY_ID
              AND usagehourslastquarterfoc.TASK_ID=MATCH_HOST_SW_INSTANCE.TASK_ID
              AND usagehourslastquarterfoc.DISC_SW_PROD_ID=MATCH_HOST_SW_INSTANCE.DISC_SW_PROD_ID
              AND usagehourslastquarterfoc.INST_GRP=MATCH_HOST_SW_INSTANCE.INST_GRP           
LEFT JOIN (
  SELECT INVENTORY_ID, TASK_ID, DISC_SW_PROD_ID, INST_GRP, INST_VAL as usagehourslastyearfoc
  FROM ${PUB_DBO_NAME}$.dbo.MATCH_HOST_SW_INSTANCE MATCH_HOST_SW_INSTANCE
  WHERE INST_KEY='usagehourslastyearfoc' AND INVENTORY_ID=${INVENTORY_ID}$ AND TASK_ID=${TASK_ID}$
)usagehourslastyearfoc  ON  usagehourslastyearfoc.INVENTORY_ID=MATCH_HOST_SW_INSTANCE.INVENTORY_ID
            AND usagehourslastyearfoc.TASK_ID=MATCH_HOST_SW_INSTANCE.TASK_ID
            AND usagehourslastyearfoc.DISC_SW_PROD_ID=MATCH_HOST_SW_INSTANCE.DISC_SW_PROD_ID
            AND usagehourslastyearfoc.INST_GRP=MATCH_HOST_SW_INSTANCE.INST_GRP          
LEFT JOIN (
  SELECT INVENTORY_ID, TASK_ID, DISC_SW_PROD_ID, INST_GRP, INST_VAL as usagedailyaveragefoc
  FROM ${PUB_DBO_NAME}$.dbo.MATCH_HOST_SW_INSTANCE MATCH_HOST_SW_INSTANCE
  WHERE INST_KEY='usagedailyaveragefoc' AND INVENTORY_ID=${INVENTORY_ID}$ AND TASK_ID=${TASK_ID}$
)usagedailyaveragefoc  ON  usagedailyaveragefoc.INVENTORY_ID=MATCH_HOST_SW_INSTANCE.INVENTORY_ID
            AND usagedailyaveragefoc.TASK_ID=MATCH_HOST_SW_INSTANCE.TASK_ID
            AND usagedailyaveragefoc.DISC_SW_PROD_ID=MATCH_HOST_SW_INSTANCE.DISC_SW_PROD_ID
            AND usagedailyaveragefoc.INST_GRP=MATCH_HOST_SW_INSTANCE.INST_GRP 
LEFT JOIN (
  SELECT INVENTORY_ID, TASK_ID, DISC_SW_PROD_ID, INST_GRP, INST_VAL as usagedailypeakfoc
  FROM ${PUB_DBO_NAME}$.dbo.MATCH_HOST_SW_INSTANCE MATCH_HOST_SW_INSTANCE
  WHERE INST_KEY='usagedailypeakfoc' AND INVENTORY_ID=${INVENTORY_ID}$ AND TASK_ID=${TASK_ID}$
)usagedailypeakfoc  ON  usagedailypeakfoc.INVENTORY_ID=MATCH_HOST_SW_INSTANCE.INVENTORY_ID
          AND usagedailypeakfoc.TASK_ID=MATCH_HOST_SW_INSTANCE.TASK_ID
          AND usagedailypeakfoc.DISC_SW_PROD_ID=MATCH_HOST_SW_INSTANCE.DISC_SW_PROD_ID
          AND usagedailypeakfoc.INST_GRP=MATCH_HOST_SW_INSTANCE.INST_GRP                         
LEFT JOIN (
  SELECT INVENTORY_ID, TASK_ID, DISC_SW_PROD_ID, INST_GRP, INST_VAL as usagepercentfoc
  FROM ${PUB_DBO_NAME}$.dbo.MATCH_HOST_SW_INSTANCE MATCH_HOST_SW_INSTANCE
  WHERE INST_KEY='usagepercentfoc' AND INVENTORY_ID=${INVENTORY_ID}$ AND TASK_ID=${TASK_ID}$
)usagepercentfoc  ON  usagepercentfoc.INVENTORY_ID=MATCH_HOST_SW_INSTANCE.INVENTORY_ID
          AND usagepercentfoc.TASK_ID=MATCH_HOST_SW_INSTANCE.TASK_ID
          AND usagepercentfoc.DISC_SW_PROD_ID=MATCH_HOST_SW_INSTANCE.DISC_SW_PROD_ID
          AND usagepercentfoc.INST_GRP=MATCH_HOST_SW_INSTANCE.INST_GRP         
WHERE MATCH_HOST_SW_INSTANCE.INVENTORY_ID=${INVENTORY_ID}$
AND   MATCH_HOST_SW_INSTANCE.TASK_ID=${TASK_ID}$
)
SELECT DISTINCT
   DISC_GUID.GUID+'.xsf' as FILENAME,
   MATCH_HOST_SW_PROD.HOST_ID,
   MATCH_HOST_SW_PROD.CAT_VERSION as version,
   CASE MATCH_HOST_SW_PROD.CAT_LICENSABLE WHEN 'yes' THEN 'Commercial' WHEN 'no' THEN 'Free' ELSE 'Unknown' END as commercial,
   MATCH_HOST_SW_PROD.CAT_VERSION_GROUP as release,
   CASE WHEN ISNULL(CAT_SW_PRODUCT.NFAMILY,0)=1 THEN MATCH_HOST_SW_PROD.CAT_PRODUCT_FAMILY+' '+MATCH_HOST_SW_PROD.CAT_PRODUCT_NAME ELSE MATCH_HOST_SW_PROD.CAT_PRODUCT_NAME END as name,
   MATCH_HOST_SW_PROD.CAT_MANUFACTURER as publisher,
   '&lt;neutral&gt;' as language,
   '&lt;generic&gt;' as os,
   MATCH_HOST_SW_PROD.CAT_TAXONOMY_CATEGORY2 as type,
   MATCH_HOST_SW_PROD.CAT_TAXONOMY2012_ID as typeid,
   MATCH_HOST_SW_PROD.CAT_SW_UUID as versionid,
   MATCH_HOST_SW_PROD.CAT_COMPONENT as component,
   MATCH_HOST_SW_PROD.CAT_EDITION as edition,
   MATCH_HOST_SW_PROD.CAT_PATCHLEVEL as servicepack,
   CASE WHEN SUITE_ID>-1 THEN 1 ELSE 0 END as issuitecomp,
   USAGEDATA.usagedayslastmonth as usagedayslastmonth,
   USAGEDATA.usagedayslastquarter as usagedayslastquarter,
   USAGEDATA.usagedayslastyear as usagedayslastyear,
   USAGEDATA.usagehourslastmonth as usagehourslastmonth,
   USAGEDATA.usagehourslastquarter as usagehourslastquarter,
   USAGEDATA.usagehourslastyear as usagehourslastyear,
   USAGEDATA.usagedailyaverage as usagedailyaverage,
   USAGEDATA.usagedailypeak as usagedailypeak,
   USAGEDATA.usagepercent as usagepercent,
   USAGEDATA.usagedayslastmonthfoc as usagedayslastmonthfoc,
   USAGEDATA.usagedayslastquarterfoc as usagedayslastquarterfoc,
   USAGEDATA.usagedayslastyearfoc as usagedayslastyearfoc,
   USAGEDATA.usagehourslastmonthfoc as usagehourslastmonthfoc,
   USAGEDATA.usagehourslastquarterfoc as usagehourslastquarterfoc,
   USAGEDATA.usagehourslastyearfoc as usagehourslastyearfoc,
   USAGEDATA.usagedailyaveragefoc as usagedailyaveragefoc,
   USAGEDATA.usagedailypeakfoc as usagedailypeakfoc,
   USAGEDATA.usagepercentfoc as usagepercentfoc,
   USAGEDATA.versionid as oldversionid
  FROM ${PUB_DBO_NAME}$.dbo.MATCH_HOST_SW_PROD
  INNER JOIN ${PUB_DBO_NAME}$.dbo.DISC_GUID ON  DISC_GUID.TASK_ID=MATCH_HOST_SW_PROD.TASK_ID
                      AND DISC_GUID.HOST_ID=MATCH_HOST_SW_PROD.HOST_ID
  INNER JOIN ${PUB_DBO_NAME}$.dbo.CAT_SW_PRODUCT ON CAT_SW_PRODUCT.CAT_SW_PRODUCT_ID=MATCH_HOST_SW_PROD.CAT_SW_PRODUCT_ID
  INNER JOIN ${PUB_DBO_NAME}$.dbo.CAT_TAXONOMY2012 ON CAT_TAXONOMY2012.CAT_TAXONOMY2012_ID=MATCH_HOST_SW_PROD.CAT_TAXONOMY2012_ID
  INNER JOIN ${PUB_DBO_NAME}$.dbo.CAT_TAXONOMY2012 TAX1 ON  TAX1.CAT_TAXONOMY2012_ID=CAT_TAXONOMY2012.CAT_TAXONOMY2012_PARENT_ID
  LEFT  JOIN USAGEDATA  ON  USAGEDATA.TASK_ID=MATCH_HOST_SW_PROD.TASK_ID
                          AND USAGEDATA.DISC_SW_PROD_ID=MATCH_HOST_SW_PROD.DISC_SW_PROD_ID
  WHERE ${PUB_DBO_NAME}$.dbo.MATCH_HOST_SW_PROD.INVENTORY_ID=${INVENTORY_ID}$
  AND   ${PUB_DBO_NAME}$.dbo.MATCH_HOST_SW_PROD.TASK_ID=${TASK_ID}$
  AND   ${PUB_DBO_NAME}$.dbo.MATCH_HOST_SW_PROD.host_id=@hostId
",
            // ApplicationXmlTemplate --
            // A TEMPLATE XMLized Application Block.
            // There are some limitations -- that come into play if you would like special data validations.
            ApplicationXmlTemplate =
            @"
<application version=""#version#"" commercial=""#commercial#"" release=""#release#"" name=""#name#"" publisher=""#publisher#"" language=""#language#"" os=""#os#"" type=""#type#"" typeid=""#typeid#"" versionid=""#versionid#"" releaseid="""" usagedayslastmonth=""#usagedayslastmonth#"" usagedayslastquarter=""#usagedayslastquarter#"" usagedayslastyear=""#usagedayslastyear#"" usagehourslastmonth=""#usagehourslastmonth#"" usagehourslastquarter=""#usagehourslastquarter#"" usagehourslastyear=""#usagehourslastyear#"" usagedailyaverage=""#usagedailyaverage#"" usagedailypeak=""#usagedailypeak#"" usagepercent=""#usagepercent#"" usagedayslastmonthfoc=""#usagedayslastmonthfoc#"" usagedayslastquarterfoc=""#usagedayslastquarterfoc#"" usagedayslastyearfoc=""#usagedayslastyearfoc#"" usagehourslastmonthfoc=""#usagehourslastmonthfoc#"" usagehourslastquarterfoc=""#usagehourslastquarterfoc#"" usagehourslastyearfoc=""#usagehourslastyearfoc#"" usagedailyaveragefoc=""#usagedailyaveragefoc#"" usagedailypeakfoc=""#usagedailypeakfoc#"" usagepercentfoc=""#usagepercentfoc#"" component=""#component#"" edition=""#edition#"" servicepack=""#servicepack#"" issuitecomp=""#issuitecomp#"" />",

            // ReleaseIdCmdTemplate -- used with TORLENOUsedAdapter
            ReleaseIdCmdTemplate =
            @"
select '35207' as versionId, '1' as releaseId
union all
select '39479' as versionId, '2' as releaseId
",
            // DOCUMENT CONFIG
            // Mostly Generic -- Adapter mapping via DocumentAdapter to handle
            // more general TranslateDocument / TranslateDocumentNode cases
            DocumentConfig = new DocAdapterTransformConfig
            {
                TransParallelOptions_EXPRESS = "1",
                TransParallelOptions = "Auto",
                
                Mapping = new DocAdapterConfig
                {
                    // Route/Type Based Maps are concepts inherited from the general DocAdapterTransformConfig
                    Routes = "TORLENOAdapterMapByRoute",
                    Types = "TORLENOAdapterMapByType",

                    // Name-Based Maps
                    Names = new List<NameAdapterConfig>
                    {
                        new NameAdapterConfig { Source = "xml", Adapter = "TORLENODocumentAdapter" },
                        new NameAdapterConfig { Source = "applicationdata", Adapter = "TORLENOAppdataAdapter" },
                        new NameAdapterConfig { Source = "filedata", Adapter = "SkipElementAndInnerAdapter" },
                        new NameAdapterConfig { Source = "storedfiles", Adapter = "SkipElementAndInnerAdapter" },
                        new NameAdapterConfig { Source = "partialapp", Adapter = "SkipElementAndInnerAdapter" },
                        new NameAdapterConfig { Source = "recogconfig", Adapter = "SkipElementAndInnerAdapter" },

                        new NameAdapterConfig { Source = "application", Adapter = "TORLENOApplicationAdapter" },
                        new NameAdapterConfig { Source = "used", Adapter = "TORLENOUsedAdapter" },
                    }
                }
            }
        };

        /// <summary>
        /// Test-Class To Push This to A File.
        /// </summary>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public static class TORLENODocAdapterTransformConfigUnitTest1
        {
            /// <summary>
            /// Builds the folder for test cases from the location of the executing assembly. For
            /// example, an assembly at C:\bin\X.dll gives
            /// C:\bin\X.dll\..\SOLDERA.API.TORLENO\XSFTransform\XmlAdapterTestCases. The "..\" step
            /// backs out of the file name, so the path resolves to
            /// C:\bin\SOLDERA.API.TORLENO\XSFTransform\XmlAdapterTestCases when it is used.
            /// </summary>
            private static string GetCasePath()
            {
                // Location is the full path of the assembly file, file name included. That is why
                // the next step appends "..\" instead of calling GetDirectoryName.
                string assemblyLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
                // Path.Combine only joins the strings and does not normalize them, so the returned
                // text still contains the ".." segment. The hard-coded backslashes are Windows
                // separators.
                return System.IO.Path.Combine(
                    System.IO.Path.Combine(assemblyLocation, @"..\"),
                    @"SOLDERA.API.TORLENO\XSFTransform\XmlAdapterTestCases"
                    );
            }

            /// <summary>
            /// CreateNewFolder(string path) method
            /// Takes in a string type parameter which creates a new folder
            /// in the directory specified by path.
            /// </summary>
            public static void CreateNewFolder(string path)
            {
                // The existence check comes before creating the folder. Repeated test runs then
                // reuse the same output folder and leave it in place.
                if (!(System.IO.Directory.Exists(path)))
                {
                    // CreateDirectory also creates any missing parent folders. The whole
                    // XmlAdapterTestCases chain appears on the first run even if none of it exists
                    // yet.
                    System.IO.Directory.CreateDirectory(path);
                }
            }

            /*
             * Test Serialize Out the current config
             */
            public static void Test_XmlSerializer_Test_Baseline_TORLENOTransformConfig()
            {
                // The case folder is computed from the assembly location each time this is called,
                // so the output lands beside whichever build is running.
                string casePath = GetCasePath();
                // The outputFolder directory has to exist before XmlWriter.Create opens a file
                // inside it. Creating the writer first would fail with a missing-directory error.
                CreateNewFolder(System.IO.Path.Combine(casePath, "outputFolder"));
                // The serializer is built for this class, so it writes the public fields and
                // properties that are not marked XmlIgnore. The templates therefore come out
                // through their Node properties, together with DocumentConfig.
                XmlSerializer cerealizer = new XmlSerializer(typeof(TORLENOAdapterTransformConfig));
                // XmlWriter.Create opens the target file for writing, replacing any earlier
                // output. Indent is set so the result is readable when edited by hand. The using
                // block disposes the writer, which flushes the content to disk.
                using (XmlWriter writer = XmlWriter.Create(System.IO.Path.Combine(casePath, @"outputFolder\TORLENOAdapterConfig.xml"), new XmlWriterSettings {Indent = true}))
                {
                    // Serializes the shared static default instance. Each template getter runs
                    // during this call, so the file reflects the template strings as they are at
                    // that moment, including any changes made to the static instance at run time.
                    cerealizer.Serialize(writer, TORLENOAdapterTransformConfig.TORLENODocAdapterTransformConfig_General);
                }
                
            }
        }

    }
}
