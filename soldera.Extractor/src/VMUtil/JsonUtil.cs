/*
 * Reads UTF-8 JSON files into lists of SubscriptionJson or FilterRelation. It derives from the
 * subscription list the distinct table names and the distinct columns of one table. GetSqlOfTables
 * and GetColumnsOfTable build on those two lookups and turn the names into comma-separated, quoted
 * SQL literal lists. Both lookups remove duplicates by keying a DataItem with upper-cased, trimmed
 * names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using soldera.Extractor.DTO;
using torsatra.Common.Model;
using torsatra.Common.Util;

namespace soldera.Extractor.VMUtil
{
    public class JsonUtil
    {
        /// <summary>
        /// 读取json文件的内容
        /// </summary>
        /// <param name="jsonPath"></param>
        /// <returns></returns>
        private string GetJsonContext(string jsonPath) {
            // The reader is disposed when the using block ends, even if ReadToEnd throws.
            using (StreamReader file = new StreamReader(jsonPath, Encoding.UTF8))
            {
                string jsonContext = file.ReadToEnd();
                return jsonContext;
            }
        }

        /// <summary>
        /// json转化为集合
        /// </summary>
        /// <param name="jsonPath"></param>
        /// <returns></returns>
        public List<SubscriptionJson> GetSubscriptionList(string jsonPath) {
            string jsonContext = GetJsonContext(jsonPath);
           var subscriptionList = CommonUtil.JsonDeserialize<List<SubscriptionJson>>(jsonContext);
           return subscriptionList;
        }
      
        /// <summary>
        /// 获取所配置的表名
        /// </summary>
        /// <param name="subscriptionList"></param>
        /// <returns></returns>
        public List<String> DistinctTables(List<SubscriptionJson> subscriptionList)
        {
            DataItem dataItem = new DataItem();//去掉重复的
            foreach (SubscriptionJson subscription in subscriptionList)
            {
                // Names are upper-cased and trimmed before keying, so "orders" and " Orders " both
                // become ORDERS; a null TableName throws NullReferenceException here.
                dataItem.SetData(subscription.TableName.ToUpper().Trim(), subscription);
            }
           return new List<string>(dataItem.DataKeyToArray());
        }

        /// <summary>
        /// 得到特定表的列
        /// </summary>
        /// <param name="subscriptionList"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public List<String> GetColumnOfTable(List<SubscriptionJson> subscriptionList, String tableName)
        {
            DataItem dataItem = new DataItem();
            foreach (SubscriptionJson subscription in subscriptionList)
            {
                // The table match ignores case but not surrounding spaces, while the stored column
                // key is trimmed and upper-cased.
                if (String.Equals(tableName, subscription.TableName,StringComparison.OrdinalIgnoreCase )) {
                    dataItem.SetData(subscription.ColumnName.ToUpper().Trim(), subscription);
                }
            }
            return new List<string>(dataItem.DataKeyToArray());
        }
       
        /// <summary>
        /// 获取所有表
        /// </summary>
        /// <param name="subscriptionList"></param>
        /// <returns></returns>
        public string GetSqlOfTables(List<SubscriptionJson> subscriptionList)
        {
            var tableKeys = DistinctTables(subscriptionList);

            // Seeding with '-1' keeps the fragment from ever being empty; e.g. tables ORDERS and
            // O'NEIL give '-1','ORDERS','O''NEIL'.
            StringBuilder sqlBuilder = new StringBuilder(@"'-1'");
            foreach (string dk in tableKeys)
            {
                sqlBuilder.Append(@",'");
                // Doubling single quotes keeps each name inside one SQL string literal.
                sqlBuilder.Append(dk.Replace("'", "''")).Append("'");
            }
            return sqlBuilder.ToString();
        }

        /// <summary>
        /// 获取某个表的列并初始化
        /// </summary>
        /// <param name="subscriptionList"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public string GetColumnsOfTable(List<SubscriptionJson> subscriptionList, string tableName)
        {
            var columns = GetColumnOfTable(subscriptionList, tableName);

            // Same layout as GetSqlOfTables, built from the chosen table's columns; a table with
            // no matching entries yields just '-1'.
            StringBuilder sqlBuilder = new StringBuilder(@"'-1'");
            foreach (string colName in columns)
            {
                sqlBuilder.Append(@",'");
                sqlBuilder.Append(colName.Replace("'", "''")).Append("'");
            }
            return sqlBuilder.ToString();
        }
      
        public List<FilterRelation> GetFilterRelationList(string rootPath, string jsonFile)
        {
            // Path.Combine joins the two parts; an absolute jsonFile replaces rootPath entirely.
            string jsonPath = Path.Combine(rootPath, jsonFile);
            string jsonContext = GetJsonContext(jsonPath);
           
            var jsonList = CommonUtil.JsonDeserialize<List<FilterRelation>>(jsonContext);

            return jsonList;
        }
    }
   
}
