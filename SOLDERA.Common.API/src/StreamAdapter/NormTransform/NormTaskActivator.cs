using System;
using System.Collections.Generic;
using SOLDERA.Common.API.StreamAdapter.ColliderTransform;
using torsatra.Common.DTO.Jober.DataSource;

namespace SOLDERA.Common.API.StreamAdapter.NormTransform
{
    /// <summary>
    /// Dispatches each call to one of four tasks chosen by the source's Rules string, matched
    /// case-insensitively by upper-casing both sides.
    /// </summary>
    public class NormTaskActivator:IFileTransTask
    {
        IDictionary<string, INormFileTransTask> taskMap = new Dictionary<string, INormFileTransTask>();
        public NormTaskActivator(NormTransProvider provider)
        {
            // Keys are the RulesOptions names upper-cased; a Rules value outside these throws
            // KeyNotFoundException on lookup, and a null Rules throws before lookup.
            taskMap.Add(RulesOptions.update.ToString().ToUpper(), new NormUpdateTask(provider));
            taskMap.Add(RulesOptions.Move.ToString().ToUpper(), new NormMoveTask(provider));
            taskMap.Add(RulesOptions.delete.ToString().ToUpper(), new NormDeleteTask(provider));
            taskMap.Add(RulesOptions.None.ToString().ToUpper(), new NormNoneTask(provider));
            // The RESTful source (Normalize from the task, Simple from its panel's test) is only read.
            taskMap.Add(RulesOptions.Normalize.ToString().ToUpper(), new NormNoneTask(provider));
            taskMap.Add(RulesOptions.Simple.ToString().ToUpper(), new NormNoneTask(provider));

        }
        public string TestConnection(IBussinessService bussinessService, object dto)
        {
            return taskMap[((APISourceStreamBase)dto).Rules.ToUpper()].TestConnection(bussinessService, dto);
        }
        public string WorkPathSourceCopy { get; set; }
        public string WorkPathExtract { get; set; }
        public string WorkPathOverwrite { get; set; }
        /// <summary>
        /// The work path properties must be set before Input or Output, since they are passed
        /// through unchanged.
        /// </summary>
        public void Input(object dto)
        {
            taskMap[((APISourceStreamBase)dto).Rules.ToUpper()].Input(dto, WorkPathSourceCopy, WorkPathExtract);
        }

        public void Output(object dto)
        {
            taskMap[((APISourceStreamBase)dto).Rules.ToUpper()].Output(dto, WorkPathSourceCopy, WorkPathOverwrite);
        }
    }
}
