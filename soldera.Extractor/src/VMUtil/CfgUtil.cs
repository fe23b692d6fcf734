/*
 * Provides small string helpers and builds SQL join text from a list of FilterRelation entries,
 * each giving a table, its key column, an Id and a ParentId. GetTableExtQuery is the entry point
 * for one table. It uses the table's own entry if there is one; otherwise it picks a relation
 * whose PkName matches one of the table's columns. Join text comes from BuildFilterWithRel and
 * BuildJoinByParent calling each other: each round adds one join to a parent table, then that
 * parent's own parent, until a table has no active parent. Relation Ids serve both as lookup keys
 * and as alias suffixes ("a" plus Id).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using torsatra.Common.Util;
using SOLDERALog;
using System.Net.Mail;
using System.Data;
using torsatra.Common.Model;
using System.Security.Cryptography;
using System.Data.SqlTypes;
namespace soldera.Extractor.VMUtil
{
    /// <summary>
    /// Holds no fields, so each method works only on its arguments and one instance can serve any
    /// number of calls.
    /// </summary>
    public class CfgUtil
    {
        /// <summary>
        /// SecurityElement.Escape replaces the XML-reserved characters &lt;, &gt;, &amp;, " and '
        /// with their entity forms.
        /// </summary>
        public string Escape(string encodingTxt)
        {
            return SecurityElement.Escape(encodingTxt);
        }
        /// <summary>
        /// Passes the three arguments to CommonUtil.IgnoreCaseReplace in the same order and returns
        /// its result unchanged.
        /// </summary>
        public string ReplaceString(string replaceStr, string srcStr, string destStr)
        {
            return CommonUtil.IgnoreCaseReplace(replaceStr, srcStr, destStr);
        }
        /// <summary>
        /// Conversion, and the handling of null or non-numeric text, are left entirely to
        /// CommonUtil.GetObjTranNull&lt;int&gt;.
        /// </summary>
        public int GetInt(string srcStr)
        {
            return CommonUtil.GetObjTranNull<int>(srcStr);
        }
        /// <summary>
        /// The comparison is ordinal and ignores case: IsStart("SELECT x", "select") is true, and
        /// an empty prefix is always true. A null srcStr throws NullReferenceException.
        /// </summary>
        public bool IsStart(string srcStr, string prefixStr)
        {
            return srcStr.StartsWith(prefixStr, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Both result strings are evaluated by the caller before the call, so neither branch is
        /// deferred.
        /// </summary>
        public string IIF(bool ifBool, string result1, string result2)
        {
            if (ifBool)
            {
                return result1;
            }
            return result2;
        }



        /// <summary>
        /// Only the first entry whose TableName matches, ignoring case, decides the result. An
        /// Ignore of "Y" or "y" gives true; anything else, including null, gives false. Later
        /// duplicates are never read, and a table with no entry gives false.
        /// </summary>
        public bool IsIgnoreRelation(string tabName, List<soldera.Extractor.DTO.FilterRelation> filterRelationList)
        {
            foreach (soldera.Extractor.DTO.FilterRelation rel in filterRelationList)
            {
                if (string.Equals(rel.TableName, tabName, StringComparison.OrdinalIgnoreCase))
                {
                    return string.Equals(rel.Ignore, "Y", StringComparison.OrdinalIgnoreCase);
                }
            }
            return false;
        }
        /// <summary>
        /// Returns a new list of the entries whose Active is "Y" in any case, keeping input order.
        /// The input list is left as it is, and an empty input gives an empty list.
        /// </summary>
        public List<soldera.Extractor.DTO.FilterRelation> GetActiveRelation(List<soldera.Extractor.DTO.FilterRelation> filterRelationList)
        {
            List<soldera.Extractor.DTO.FilterRelation> relList = new List<soldera.Extractor.DTO.FilterRelation>();
            foreach (soldera.Extractor.DTO.FilterRelation rel in filterRelationList)
            {
                if (string.Equals(rel.Active, "Y", StringComparison.OrdinalIgnoreCase))
                {
                    relList.Add(rel);
                }
            }
            return relList;

        }
        /// <summary>
        /// Looks for the parent only among active entries. The whole active list is indexed by Id
        /// before the parent is read, so a parent may come before or after its child. If several
        /// active entries share the table name, the last one's ParentId wins. -1 doubles as the
        /// no-parent marker, so a ParentId of -1 yields null, as does a table with no active entry.
        /// </summary>
        public soldera.Extractor.DTO.FilterRelation GetParentRelObject(string tabName, List<soldera.Extractor.DTO.FilterRelation> filterRelationList)
        {
            DataItem dataItem = new DataItem();
            int intParentId = -1;
            List<soldera.Extractor.DTO.FilterRelation> activeRelList = GetActiveRelation(filterRelationList);
            foreach (soldera.Extractor.DTO.FilterRelation rel in activeRelList)
            {
                dataItem.SetData(rel.Id.ToString(), rel);
                if (string.Equals(rel.TableName, tabName, StringComparison.OrdinalIgnoreCase))
                {
                    intParentId = rel.ParentId;
                }
            }
            if (intParentId != -1)
            {
                return dataItem.GetValByKey<soldera.Extractor.DTO.FilterRelation>(intParentId.ToString());
            }
            return null;
        }
        /// <summary>
        /// Returns the first entry for the table whatever its Active value, so an inactive or
        /// ignored entry is still found here. Returns null when none matches.
        /// </summary>
        public soldera.Extractor.DTO.FilterRelation GetRelObject(string tabName, List<soldera.Extractor.DTO.FilterRelation> filterRelationList)
        {
            DataItem dataItem = new DataItem();
            foreach (soldera.Extractor.DTO.FilterRelation rel in filterRelationList)
            {
                dataItem.SetData(rel.Id.ToString(), rel);
                if (string.Equals(rel.TableName, tabName, StringComparison.OrdinalIgnoreCase))
                {

                    return rel;
                }
            }
            return null;

        }
        /// <summary>
        /// Returns the join to this table's active parent followed by the joins of all its
        /// ancestors, or "" when there is no active parent. The child side uses tabCol and the
        /// parent side uses parTabCol, each falling back to the parent's PkName when empty. E.g. a
        /// parent with Id 3 and PkName CID, with both columns empty, gives a join on
        /// a3.CID=alias.CID.
        /// </summary>
        public string BuildFilterWithRel(string aliasName, string tabName, string tabCol, string parTabCol, List<soldera.Extractor.DTO.FilterRelation> jsonList, bool leftJoin)
        {
            string retStr = "";
            soldera.Extractor.DTO.FilterRelation rel = GetParentRelObject(tabName, jsonList);

            if (rel != null)
            {
                string parentAliasName = "a" + rel.Id;
                string childColName = "";
                if (!string.IsNullOrEmpty(tabCol))
                {
                    childColName = tabCol;
                }
                else
                {
                    childColName = rel.PkName;
                }
                string parColName = "";
                if (!string.IsNullOrEmpty(parTabCol))
                {
                    parColName = parTabCol;
                }
                else
                {
                    parColName = rel.PkName;
                }
                retStr = BuildJoinByParent(aliasName, jsonList, leftJoin, rel, parentAliasName, parColName, childColName);
                // Every ${alias_name} in the parent's AppendQuery becomes the parent alias, e.g.
                // "a3". The text is placed after the whole ancestor chain, not directly after this
                // join.
                if (!string.IsNullOrEmpty(rel.AppendQuery))
                {
                    retStr = retStr + " " + rel.AppendQuery.Replace("${alias_name}", parentAliasName);
                }
            }
            return retStr;
        }
        /// <summary>
        /// Three cases, chosen by the table's own entry. Ignore=Y gives "" and an info log. Any
        /// other entry goes through BuildFilterWithRel with its ColumnName and RelColumnName. No
        /// entry at all falls back to matching the table's COLUMN_NAME values against relation key
        /// names.
        /// </summary>
        public string GetTableExtQuery(string aliasName, string tableName, System.Collections.Generic.List<DataRow> columns, List<soldera.Extractor.DTO.FilterRelation> jsonList, bool leftJoin)
        {
            string query = "";
            soldera.Extractor.DTO.FilterRelation rel = GetRelObject(tableName, jsonList);
            if (rel == null)
            {
                DataItem dataItem = new DataItem();
                foreach (soldera.Extractor.DTO.FilterRelation item in jsonList)
                {
                    // Keys every entry, inactive ones included, by PkName, so that a column name
                    // can be matched to the relation whose key it carries.
                    dataItem.SetData(item.PkName, item);
                }
                bool findRel = false;
                {
                    List<object> orderList = new List<object>();
                    foreach (DataRow dr in columns)
                    {
                        string colName = CommonUtil.GetObjTranNull<string>(dr["COLUMN_NAME"]);
                        if (dataItem.ContainsKey(colName))
                        {
                            soldera.Extractor.DTO.FilterRelation curObj2 = dataItem.GetValByKey<soldera.Extractor.DTO.FilterRelation>(colName);
                            string parentAliasName = "a" + curObj2.Id;
                            string parColName = curObj2.PkName;
                            string childColName = colName;
                            // Joins the matched relation's table on the same column name on both
                            // sides, then adds its ancestors. E.g. column CID matching relation Id
                            // 5 gives a5.CID=alias.CID.
                            query = BuildJoinByParent(aliasName, jsonList, leftJoin, curObj2, parentAliasName, parColName, childColName);
                            findRel = true;
                            orderList.Add(new
                            {
                                Level = curObj2.Level,
                                Filter = query
                            });
                        }
                    }

                    if (findRel)
                    {
                        // OrderBy is stable and ascending, so the match with the lowest Level wins
                        // and ties keep column order. E.g. matches at Level 2, then Level 1,
                        // return the Level 1 join.
                        orderList = orderList.OrderBy((i) => ((dynamic)i).Level).ToList();
                        query = (string)((dynamic)orderList[0]).Filter;
                    }
                    else
                    {
                        // No column matched, so the method returns "" and only a warning is
                        // logged.
                        SOLDERALogger.DEFAULT.WarnFormat("Can't find query filter for table [{0}]", tableName);
                    }


                }
            }
            else if (string.Equals(rel.Ignore, "Y", StringComparison.OrdinalIgnoreCase))
            {
                SOLDERALogger.DEFAULT.InfoFormat("[{0}]Ignore=Y", tableName);
            }
            else
            {
                query = BuildFilterWithRel(aliasName, rel.TableName, rel.ColumnName, rel.RelColumnName, jsonList, leftJoin);
            }

            return query;
        }
        /// <summary>
        /// Both forms start with a space, and the ancestors' joins come after this join, which
        /// declares the alias they name. E.g. alias "t", parent Id 3 on table P with key PID
        /// and no grandparent gives " inner join P a3 on a3.PID=t.PID " or " left join P a3 on
        /// a3.PID=t.PID ".
        /// </summary>
        private string BuildJoinByParent(string aliasName, List<soldera.Extractor.DTO.FilterRelation> jsonList, bool leftJoin, soldera.Extractor.DTO.FilterRelation parRelation, 
                                         string parentAliasName, string parColName, string childColName)
        {
            string query = "";
            string joinType = "inner";
            if (leftJoin)
            {
                joinType = "left";
            }
            // The trailing call climbs one level: parentAliasName becomes the child alias there,
            // and the parent's ColumnName and RelColumnName pick the columns for the grandparent
            // join. Each level recurses once more, so the ParentId chain must end at an entry with
            // no active parent.
            query = " " + joinType + " join "
                    + parRelation.TableName + " " + parentAliasName + " on "
                    + parentAliasName + "." + parColName + "=" + aliasName + "." + childColName + " " + BuildFilterWithRel(parentAliasName, parRelation.TableName, parRelation.ColumnName, parRelation.RelColumnName, jsonList, leftJoin);
            return query;
        }
        
    }
}
