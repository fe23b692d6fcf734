using System.Collections.Generic;
using System.Data;
using torsatra.Common.Util;

namespace torsatra.Common.DTO
{
    /// <summary>
    /// Evaluates calculated-field expressions over named text parameters.
    /// </summary>
    public class ExprHandlers
    {
        public ExprBinder Binder { get; private set; }

        public ExprHandlers()
        {
            Binder = new ExprBinder();
        }
    }

    /// <summary>
    /// Holds the parameter values and evaluates an expression in DataColumn.Expression syntax,
    /// where each parameter is a text column: for example NAME + '-' + ID,
    /// IIF(LEN(HOST) &gt; 0, HOST, 'n/a') or SUBSTRING([FULL NAME], 1, 3).
    /// </summary>
    public class ExprBinder
    {
        private readonly Dictionary<string, string> paramValues = new Dictionary<string, string>();

        public void SetParamValue(string name, string value)
        {
            paramValues[name] = value;
        }

        public void ClearAllParamValue()
        {
            paramValues.Clear();
        }

        public T Invoke<T>(string expression)
        {
            using (var table = new DataTable())
            {
                table.Locale = System.Globalization.CultureInfo.InvariantCulture;
                foreach (var name in paramValues.Keys)
                {
                    table.Columns.Add(name, typeof(string));
                }
                var row = table.NewRow();
                foreach (var param in paramValues)
                {
                    row[param.Key] = (object)param.Value ?? System.DBNull.Value;
                }
                table.Rows.Add(row);
                table.Columns.Add("<expression>", typeof(object), expression);
                return CommonUtil.GetObjTranNull<T>(row["<expression>"]);
            }
        }
    }
}
