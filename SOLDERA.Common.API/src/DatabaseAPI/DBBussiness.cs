/*
 * Runs a database extraction task. Each configured SQL statement is executed against the source,
 * and its result is written as a CSV file in a per-session work folder, next to a queries.txt copy
 * of the configuration XML. CreateDataSourceAPI builds the APISourceDB from config, Init supplies
 * the service that gives the default work folder, and Input does the work and returns the folder
 * path. All tables run on one open SQL session in list order. Output and PopulateProgress do
 * nothing, and TestConnection reports failures as text instead of throwing.
 */
using System;
using System.Configuration;
using System.IO;
using System.Text;
using SOLDERALog;
using torsatra.Common;
using torsatra.Common.DTO;
using torsatra.Common.IO;
using torsatra.Common.Model;
using SOLDERA.DAC.DAO;
using System.Data.SqlClient;
using System.Collections.Generic;
using Newtonsoft.Json;
using SOLDERA.Common.API.APIStack;
using System.Linq;
using System.Data;
using torsatra.Common.DTO.Jober.DataSource;

namespace SOLDERA.Common.API.DatabaseAPI
{
    public class DBBussiness : IAPITaskBussiness
    {
        private IBussinessService bussinessService;
        private Func<String, String> readXMLResource;
        string rootWorkFolder;

        /// <summary>
        /// Reads the Type attribute and the Connection child element of the configuration. If that
        /// element is missing, null is passed to Connection.CreateNew.
        /// </summary>
        public torsatra.Common.DTO.Jober.DataSource.DataSourceAPI CreateDataSourceAPI(DataSourceConfig dataSourceConfig)
        {
            var dataSourceAPI = DataSourceConfig.CreateDataSourceAPI<APISourceDB>(dataSourceConfig);
            dataSourceAPI.DataBaseType = dataSourceConfig.Configuration.GetAttribute("Type");
            dataSourceAPI.Connection = Connection.CreateNew((System.Xml.XmlElement)dataSourceConfig.Configuration.SelectSingleNode("Connection"));
            dataSourceAPI.ConfigContentRestAuth_Xml = dataSourceConfig.ConfigurationDocXml;
            return dataSourceAPI;
        }
        public void Init(IBussinessService bussinessService)
        {
            this.bussinessService = bussinessService;
        }
        /// <summary>
        /// Only appends "DBAPIExtractor" to the default folder; apiTaskDTO is not read.
        /// </summary>
        static String InitConfigWithConnection(APITaskDTO apiTaskDTO, String rootWorkFolderDefault)
        {
            var rootWorkFolder = Path.Combine(rootWorkFolderDefault, "DBAPIExtractor");
            return rootWorkFolder;
        }
        /// <summary>
        /// Init must run first, because the default work folder comes from its service. The
        /// resolved root is stored in a field before the static overload runs.
        /// </summary>
        public String Input(int apiSessionId, APITaskDTO apiTaskDTO)
        {
            rootWorkFolder = InitConfigWithConnection(apiTaskDTO, this.bussinessService.GetDefaultWorkFolder());
            return Input(this.rootWorkFolder, this.readXMLResource, apiSessionId, apiTaskDTO);
        }

        static String Input(String rootWorkFolder, Func<String, String> readXMLResource, int apiSessionId, APITaskDTO apiTaskDTO)
        {
            var workPathSourceCopy = BussinessHelper.Default.GetOrCreateWorkFolder(apiSessionId, rootWorkFolder, "DBAPI_workPathSourceCopy", true);
            var sourceAPI = (APISourceDB)apiTaskDTO.Source;
            var connection = sourceAPI.Connection;

            // Opens and closes one session first, so a bad connection throws before any table is
            // read.
            TestConnection(apiTaskDTO, null);

            // Defaults are 60 for the connect timeout and 14400 seconds (four hours) per command.
            // int.Parse throws FormatException if a setting is not a number.
            int connectTimeout = 60;
            if (connection.Settings.ContainsKey("connect timeout"))
            {
                connectTimeout = int.Parse(connection.Settings["connect timeout"]);
            }

            int commandTimeout = 14400;
            if (connection.Settings.ContainsKey("Command Timeout"))
            {
                commandTimeout = int.Parse(connection.Settings["Command Timeout"]);
            }

            TaskExtractorConfig config = TaskExtractorConfig.FromXML(((SOLDERA.Common.API.APIStack.DataSourceConfig)sourceAPI.DataSourceConfig).ConfigurationDocXml);
            FTFormatter ftformatter = new FTFormatter();
            ftformatter.Delimiter = ",";
            ftformatter.TextQualifier = "\"";
            
            // DBConnection strips "Command Timeout" from the connection settings; that value is
            // applied to each command below instead. This one session stays open across all
            // tables.
            using (var session = new SqlSession(sourceAPI.DBConnection))
            {
                session.Open();

                foreach (TaskExtractorConfigTable table in config.Tables)
                {
                    var sql = table.SQL;
                    // Tables whose type starts with "#" are run without reading results and
                    // produce no CSV. They share the session with later tables, so list order
                    // matters when they set something up.
                    if (table.TableType.StartsWith("#"))
                    {
                        DataAccessObject.ExecuteNonQuery(session, sql);
                    }
                    else
                    {
                        using (var command = session.Connection.CreateCommand())
                        {
                            command.CommandText = sql;
                            command.CommandTimeout = commandTimeout;
                            SOLDERALogger.DEFAULT.Info("Begin execute SQL of " + table.TableType + "\r\n"
                                + "ConnectTimeoutMinutes=" + connectTimeout + "\r\n"
                                + "CommandTimeoutSeconds=" + commandTimeout + "\r\n"
                                + sql);
                            DataTable reportTable = null;

                            Func<int, DataColumn> castDataReaderColumn2DataColumn = null;
                                
                            using (IDataReader reader = DataAccessObject.ExecuteReader(session, command))
                            {
                                reportTable = new DataTable();
                                // Adds one string-typed column per result field, named as the
                                // reader names it; the Select over indices maps each index to
                                // itself. Two result columns with the same name make AddRange
                                // throw DuplicateNameException.
                                reportTable.Columns.AddRange(Enumerable.Range(0, reader.FieldCount).Select((i, ii) => ii).Select(castDataReaderColumn2DataColumn ?? (castDataReaderColumn2DataColumn = i => new DataColumn { ColumnName = reader.GetName(i), DataType = typeof(string) })).ToArray());
                                DataColumn[] reportColumns = reportTable.Columns.Cast<DataColumn>().ToArray();
                                // The file is named after the table type plus .csv, overwritten on
                                // each run, and written as UTF-8 with a comma delimiter and
                                // double-quote qualifier.
                                using (var writer = new StreamWriter(Path.Combine(workPathSourceCopy, table.TableType + ".csv"), false, Encoding.UTF8))
                                {
                                    using (FTWriter ftWriter = new FTWriter(writer, ftformatter))
                                    {
                                        FormatCSVLine(ftWriter, reportColumns.Select(i => i.ColumnName).ToArray());
                                        // A schema-only copy that holds one row at a time. Rows
                                        // are never added to it, so memory does not grow with the
                                        // result size.
                                        var rt = reportTable.Clone();
                                        SOLDERALogger.DEFAULT.Info("Begin read SQL result of " + table.TableType + ".");
                                        while (reader.Read())
                                        {
                                            var row = rt.NewRow();
                                            for (int i = 0; i < reader.FieldCount; i++)
                                            {
                                                // Every value becomes a string. A database NULL
                                                // arrives as DBNull, whose ToString is empty, so
                                                // NULLs are written as empty fields.
                                                row[i] = (reader[i] ?? "").ToString();
                                            }
                                            FormatCSVLine(ftWriter, reportColumns, row);
                                        }
                                        SOLDERALogger.DEFAULT.Info("Finish read SQL result of " + table.TableType + ".");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Written only after every table succeeds; an exception in any table skips it.
            GenerateQueriesTxt(workPathSourceCopy, apiTaskDTO);
            return workPathSourceCopy;
        }

        static void FormatCSVLine(FTWriter ftWriter, DataColumn[] reportColumns, DataRow row)
        {
            // Reads values by column name in the header's column order, so each data row lines up
            // with the header written from the same array.
            FormatCSVLine(ftWriter, reportColumns.Select(i => row[i.ColumnName] ?? "")
                .Select(v => (v ?? "").ToString()).ToArray());
        }

        static void FormatCSVLine(FTWriter ftWriter, String[] values)
        {
            FTRow ftRow = new FTRow();
            Array.ForEach(values, value => ftRow.Add(value));
            ftWriter.WriteRow(ftRow);
        }

        static void GenerateQueriesTxt(String workPathExtract, APITaskDTO apiTaskDTO)
        {
            var source = (APISourceDB)apiTaskDTO.Source;
            var queriesXML = ((SOLDERA.Common.API.APIStack.DataSourceConfig)source.DataSourceConfig).ConfigurationDocXml;
            File.WriteAllText(Path.Combine(workPathExtract, "queries.txt"), queriesXML);
        }
        public void Output(int apiSessionId, APITaskDTO apiTaskDTO)
        {
        }

        public String PopulateProgress(int apiSessionId, APITaskDTO apiTaskDTO)
        {
            return "";
        }

        /// <summary>
        /// Returns the next task id from MessageQueue; apiTaskDTO is not inspected.
        /// </summary>
        public int Start(APITaskDTO apiTaskDTO)
        {
            return MessageQueue.FactorNextTaskId();
        }
        static void TestConnection(APITaskDTO apiTaskDTO, IBussinessService bussinessService)
        {
            // Only opens and disposes a session to prove the connection works.
            using (var session = new SqlSession(((APISourceDB)apiTaskDTO.Source).DBConnection))
            {
                session.Open();
            }
        }
        /// <summary>
        /// Returns an empty string on success and the exception's full ToString, stack trace
        /// included, on failure.
        /// </summary>
        public String TestConnection(APITaskDTO apiTaskDTO)
        {
            try
            {
                TestConnection(apiTaskDTO, this.bussinessService);
            }
            catch (System.Exception e)
            {
                return e.ToString();
            }

            return "";
        }
    }
}
