/*
 * Runs an ordered list of calculation steps, read as JSON from the session's custom settings,
 * against one row of string fields. Each step evaluates its expression in the ExpressionContext
 * chosen by its scope key, then either writes the text result into a field or decides whether the
 * row is dropped. TransferScopes must run before CalculateRow, because a scope key missing from
 * ScopeContexts raises an error inside the step loop.
 */
namespace SOLDERA.Common.API
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using torsatra.Common.DTO;
    using Newtonsoft.Json;
    using SOLDERALog;

    public class CalculateFieldFlowCtx
    {
        public CalculateFieldFlowCtx.CalculateItem[] CalculateItems { get; set; }
        public Dictionary<string, ExpressionContext> ScopeContexts { get; set; }
       
        public CalculateFieldFlowCtx()
        {
            CalculateItems = new CalculateItem[] { };
            ScopeContexts = new Dictionary<string, ExpressionContext>();
        }

        public CalculateFieldFlowCtx(ConfigBase config) : this()
        {
            if (config.SessionConfig.CustomConfigs.ContainsKey(ConfigBase.CONTEXT_TABLE_READER_CalculateField_ProcessFlow))
            {
                CalculateItems = JsonConvert.DeserializeObject<CalculateFieldFlowCtx.CalculateItem[]>(config.SessionConfig.CustomConfigs[ConfigBase.CONTEXT_TABLE_READER_CalculateField_ProcessFlow]);

                foreach (var item in CalculateItems)
                {
                    // Null names become "", so steps without a scope share one context.
                    // Uppercasing means an assignment matches only an uppercase row key, unless
                    // the row dictionary ignores case.
                    item.AssignField = (item.AssignField ?? "").ToUpper();
                    item.DataScopeKey = (item.DataScopeKey ?? "").ToUpper();
                }
            }
        }

        /// <summary>
        /// Points scopeCtx at this instance's ScopeContexts, first adding an empty
        /// ExpressionContext for each of its scope keys that is not yet present. Instances whose
        /// steps name the same scope then evaluate through one shared context. The lock covers the
        /// check-then-add.
        /// </summary>
        public void TransferScopes(CalculateFieldFlowCtx scopeCtx)
        {
            lock (ScopeContexts)
            {
                foreach (var item in scopeCtx.CalculateItems)
                {
                    if (ScopeContexts.ContainsKey(item.DataScopeKey) == false)
                        ScopeContexts[item.DataScopeKey] = new ExpressionContext();
                }
                scopeCtx.ScopeContexts = ScopeContexts;
            }
        }

        /// <summary>
        /// Changes calculateRow in place and returns it, or returns null when a drop test fires. A
        /// failing step is reported through pageContext when one is given. It is then rethrown
        /// unless the retry settings allow dropping at value level, in which case the loop moves on
        /// to the next step.
        /// </summary>
        public Dictionary<string, string> CalculateRow(Dictionary<string, string> calculateRow, ConfigBase config, FlatTablePageContext pageContext, string ctxKey)
        {
            if (CalculateItems.Any() == false) return calculateRow;

            // With no config, default retry settings decide whether errors are rethrown.
            var retryHandling = config == null ? new ConfigItem.RetryHandling(() => SOLDERALogger.DEFAULT) : config.RetryHandling;
            var result = calculateRow;
            var resultOnFalse = calculateRow.ToDictionary(i => i.Key, i => i.Value);

            foreach (var calculate in CalculateItems)
            {
                try
                {
                    var scope = ScopeContexts[calculate.DataScopeKey];
                    var val = (scope.Eval(calculate, result) ?? "").ToString();
                    switch (calculate.ReturnHandling)
                    {
                        case ReturnHandling.TestDropBundle:
                            // The method returns here either way, so steps after a drop test never
                            // run. Example: a result of " true " returns null, while "yes" or "1"
                            // is not read as true and returns the row.
                            return TestDropBundle(val) ? null : result;
                        case ReturnHandling.AssignValue:
                            //new assign for result
                            AssignValue(calculate, val, result);
                            AssignValue(calculate, val, resultOnFalse);
                            break;
                        default:
                            // An unknown handling value lands in the same catch as evaluation
                            // errors.
                            throw new NotSupportedException();
                    }
                }
                catch (Exception ex)
                {
                    if (pageContext != null)
                        pageContext.PrintErrorSource(config, ctxKey, calculate.Expression, new Exception("process [value] in errors", ex));

                    if (retryHandling.DropDataOnErrorScopeLevel < ConfigItem.DataScopeLevel.Value)
                        throw;
                }
            }
            return result;
        }
        public Dictionary<string, string> CalculateRow(Dictionary<string, string> calculateRow) { return CalculateRow(calculateRow, null, null, null); }

        private bool TestDropBundle(object value)
        {
            if (value is bool)
                return (bool)value;

            bool parsed;
            return bool.TryParse((value ?? "").ToString().Trim(), out parsed) && parsed;
        }
        /// <summary>
        /// Overwrite always writes. OverwriteNull writes only when the key is absent or its value
        /// is null or empty. Example with OverwriteNull and "5": {"A":""} becomes {"A":"5"}, but
        /// {"A":"1"} stays. Any other condition value leaves the map unchanged.
        /// </summary>
        private void AssignValue(CalculateItem calculate, object value, Dictionary<string, string> valueColumnMap)
        {
            value = (value ?? "").ToString();
            switch (calculate.AssignCondition)
            {
                case AssignCondition.Overwrite:
                    valueColumnMap[calculate.AssignField] = (string)value;
                    break;
                case AssignCondition.OverwriteNull:
                    if (valueColumnMap.ContainsKey(calculate.AssignField) == false || String.IsNullOrEmpty(valueColumnMap[calculate.AssignField]) == true)
                        valueColumnMap[calculate.AssignField] = (string)value;
                    break;
            }
        }


        public class CalculateItem
        {
            [JsonProperty("PROCESSFLOW_EXPRESSION")]
            public string Expression { get; set; }
            [JsonProperty("PROCESSFLOW_EXPRESSIONTYPE")]
            public ExpressionType ExpressionType { get; set; }
            [JsonProperty("PROCESSFLOW_DATASCOPE")]
            public string DataScopeKey { get; set; }
            [JsonProperty("PROCESSFLOW_RETURNHANDLING")]
            public ReturnHandling ReturnHandling { get; set; }
            [JsonProperty("PROCESSFLOW_ASSIGNFIELD")]
            public string AssignField { get; set; }
            [JsonProperty("PROCESSFLOW_ASSIGNCONDITION")]
            public AssignCondition AssignCondition { get; set; }
        }
        public enum ExpressionType
        {
            ExprHandlers,
            Constant
        }
        public enum ReturnHandling
        {
            AssignValue,
            TestDropBundle
        }
        public enum AssignCondition
        {
            Overwrite,
            OverwriteNull
        }

        public class ExpressionContext
        {
            private object scopeLock = new object();
            private Dictionary<string, object> scopeData = new Dictionary<string, object>();
            private ExprHandlers exprHandlers = new ExprHandlers();

            public object Eval(CalculateItem calculate, Dictionary<string, string> exprHandlerParms)
            {
                // The lock keeps the clear, set and invoke sequence on this scope's binder from
                // interleaving when threads share the context.
                lock (scopeLock)
                {
                    #region 1. Expression to exprHandlers

                    if (calculate.ExpressionType == ExpressionType.ExprHandlers)
                    {
                        exprHandlers.Binder.ClearAllParamValue();

                        foreach (var key in exprHandlerParms.Keys.ToArray())
                            exprHandlers.Binder.SetParamValue(key, exprHandlerParms[key]);

                        return exprHandlers.Binder.Invoke<object>(calculate.Expression);
                    }

                    #endregion

                    #region 2. Expression to Const

                    else if (calculate.ExpressionType == ExpressionType.Constant)
                    {
                        return calculate.Expression;
                    }

                    #endregion

                    throw new NotSupportedException();
                }
            }
        }
    }
}
