/*
 * Builds the file transform task for the XSF TORLENO package. It names a publish config for each
 * supported database type and the extractor config, and wires three database lookups into an
 * XSFTransProvider. On every file-to-file overwrite, the provider hands those lookups to a new
 * XSFAdapterTransform. Each lookup first escapes its SQL template through a parameter table that
 * is built once per task on first use. It then runs the query in a fresh SqlSession under
 * XSFAdapter.DBAccessLock, with a retry count of 5 passed to DAOHelper.RetryAction.
 */
using SOLDERA.Common.API;
using SOLDERA.Common.API.StreamAdapter.APITransform;
using SOLDERA.Common.API.StreamAdapter.NormTransform;
using SOLDERA.DAC.DAO;
using torsatra.Common.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;

namespace SOLDERA.API.TORLENO
{
    public class XSFTaskBussiness : NormTaskBussiness
    {
        public XSFTaskBussiness()
        {
            // Called in both constructors, so the XSF transforms are set up whichever overload
            // creates the task.
            XSFTetris.InitTransform();
        }

        public XSFTaskBussiness(IBussinessService bussinessService)
            : base(bussinessService)
        {
            XSFTetris.InitTransform();
        }

        /// <summary>
        /// Only MSSQL and Oracle have a publish config here; no entry exists for any other
        /// connection type.
        /// </summary>
        protected override IDictionary<ConnectionType, string> GetAdapterTransformConfigMap_PkgName()
        {
            return new Dictionary<ConnectionType, string>()
             {
                 {ConnectionType.MSSQL, "xsf.torleno.full.publish(MSSQL).config"},
                 {ConnectionType.Oracle, "xsf.torleno.full.publish(ORA).config"}
             };
        }

        protected override string GetPuzzleTransformConfig_PkgName()
        {
            return "xsf.torleno.full.extractor.config";
        }

        protected override IFileTransTask FactorFileTransformTask(APITaskDTO apiTaskDTO)
        {
            // The parameters variable and its lock are captured by the escape delegate, so each
            // task built here gets its own table, created on the first escape call.
            Common.API.ConfigItem.ParameterTable parameters = null;
            object parametersLock = new object();
            Func<string, string> escape = (cmd) =>
            {
                // The lock stops concurrent lookups from building the table and attaching query
                // variables twice; once the table is set, Escape itself runs outside the lock.
                lock (parametersLock)
                {
                    if (parameters == null)
                    {
                        var table = new Common.API.ConfigItem.ParameterTable(() => SOLDERALog.SOLDERALogger.DEFAULT, Common.API.ConfigItem.ParameterTable.FormatKeyOldStyle);
                        table.AttachQueryVariables(apiTaskDTO, this.bussinessService);
                        // Assigned only after the query variables are attached, so a thread that
                        // finds it non-null inside the lock sees a filled table.
                        parameters = table;
                    }
                }
                return parameters.Escape(cmd);
            };

            // The last two delegates read the puzzle and adapter config contents from the base
            // class for this apiTaskDTO whenever the provider asks.
            return new NormTaskActivator(new XSFTransProvider((hostIdCmdTemplate, guid) =>
             {
                 hostIdCmdTemplate = escape(hostIdCmdTemplate);

                 // All three lookups take the same XSFAdapter.DBAccessLock, so their queries never
                 // run at the same time.
                 lock (XSFAdapter.DBAccessLock)
                 {
                     // If RetryAction yields null, the ?? operator substitutes "0", so the caller
                     // always gets a string; a DBNull or empty scalar still comes back as empty
                     // text.
                     return (DAOHelper.RetryAction<object>(() =>
                     {
                         using (var sqlSession = new SqlSession())
                         {
                             sqlSession.Open();
                             // Single quotes are doubled and the guid is wrapped in quotes, so
                             // ab'c becomes 'ab''c' and a null guid becomes ''.
                             var cmd = hostIdCmdTemplate.Replace(@"@GUID", "'" + (guid ?? string.Empty).Replace("'", "''") + "'");
                             var hostId = DataAccessObject.ExecuteScalar(sqlSession, cmd);
                             // A null or empty scalar only logs a warning with the final SQL, and
                             // the value is still returned.
                             if (hostId == null || string.IsNullOrEmpty(hostId.ToString()))
                             {
                                 SOLDERALog.SOLDERALogger.DEFAULT.WarnFormat(I18N.Resource.HostIdNotFound, cmd);
                             }
                             return hostId;
                         }
                     }, 5) ?? "0").ToString();
                 }
             }, (applicationCmdTemplate, hostId) =>
             {
                 applicationCmdTemplate = escape(applicationCmdTemplate);
                 lock (XSFAdapter.DBAccessLock)
                 {
                     return DAOHelper.RetryAction<DataTable>(() =>
                     {
                         using (var sqlSession = new SqlSession())
                         {
                             sqlSession.Open();
                             // The host id has its quotes doubled but is not wrapped in quotes, so
                             // the template must supply any quoting; a null hostId makes Replace
                             // remove @hostId entirely.
                             return DataAccessObject.ExecuteQuery(sqlSession, applicationCmdTemplate.Replace(@"@hostId", hostId == null ? null : hostId.Replace("'", "''"))).Tables[0];
                         }
                     }, 5);
                 }

             }, (releaseIdCmdTemplate) =>
             {
                 releaseIdCmdTemplate = escape(releaseIdCmdTemplate);
                 lock (XSFAdapter.DBAccessLock)
                 {
                     return DAOHelper.RetryAction<DataTable>(() =>
                     {
                         using (var sqlSession = new SqlSession())
                         {
                             sqlSession.Open();
                             // The release-id template is only escaped and gets no value
                             // substituted; the first result table is returned.
                             return DataAccessObject.ExecuteQuery(sqlSession, releaseIdCmdTemplate).Tables[0];
                         }
                     }, 5);
                 }
             }, (path) =>
             {
                 // The tuple's three items are passed to TrySharedFolder in order.
                 return this.bussinessService.TrySharedFolder(path.Item1, path.Item2, path.Item3);
             }, () => base.GetPuzzleTransConfigContent(apiTaskDTO), () => base.GetAdapterTransConfigContent(apiTaskDTO)));
        }
    }

    /// <summary>
    /// Stores the three lookup delegates for the adapter transform and passes the endpoint
    /// registration and config readers to NormTransProvider.
    /// </summary>
    public class XSFTransProvider : NormTransProvider
    {
        Func<string, string, string> getHostIdValue;
        Func<string, string, DataTable> getAppDataTable;
        Func<string, DataTable> getReleaseIdValue;

        public XSFTransProvider(Func<string, string, string> getHostIdValue, Func<string, string, DataTable> getAppDataTable, Func<string, DataTable> getReleaseIdValue, Func<System.Tuple<string, string, string>, string> registerEndpoint,
            Func<string> readPuzzleTransformConfig, Func<string> readAdapterTransformConfig)
            : base(registerEndpoint, readPuzzleTransformConfig, readAdapterTransformConfig)
        {
            this.getAppDataTable = getAppDataTable;
            this.getHostIdValue = getHostIdValue;
            this.getReleaseIdValue = getReleaseIdValue;
        }


        /// <summary>
        /// A new XSFAdapterTransform is built on each call with the stored delegates; the remaining
        /// arguments come from args or are passed as null.
        /// </summary>
        protected override void OverwriteFile2File(AdapterTransformArgs args)
        {
            (new XSFAdapterTransform()
            {
                GetHostIdValue = this.getHostIdValue,
                GetAppDataTable = this.getAppDataTable,
                GetReleaseIdValue = this.getReleaseIdValue
            }).Transform(args.InputFolder, args.InputFiles, args.OutputFolder, args.TransformConfig, null, null, null, null,
            args.InputParallelOptions, null, args.InputFetchSize, null, args.ApiExtensionsDTO);

        }
    }
}
