/*
 * Routes each file-transfer step to the task for the source's Rules value. All four tasks are
 * built once and share one provider. Callers set the three work path properties, then call Input
 * and Output, which pass those paths on.
 */
using SOLDERA.API.TORLENO.ColliderTransform;
using torsatra.Common.DTO;
using torsatra.Common.DTO.Jober.DataSource;
using torsatra.Common.MapdataService;
using SOLDERA.Common.API;
using System;
using System.Collections.Generic;

namespace SOLDERA.API.TORLENO
{
    public class TORLENOTaskActivator : IFileTransTask
    {
        /// <summary>
        /// Keys are the upper-cased enum names, such as "MOVE".
        /// </summary>
        IDictionary<string, IHPUDFileTransTask> taskMap = new Dictionary<string, IHPUDFileTransTask>();

        public TORLENOTaskActivator(TORLENOTransProvider provider)
        {
            taskMap.Add(RulesOptions.Update.ToString().ToUpper(), new TORLENOUpdateTask(provider));
            taskMap.Add(RulesOptions.Move.ToString().ToUpper(), new TORLENOMoveTask(provider));
            taskMap.Add(RulesOptions.Delete.ToString().ToUpper(), new TORLENODeleteTask(provider));
            taskMap.Add(RulesOptions.None.ToString().ToUpper(), new TORLENONoneTask(provider));
        }

        public string TestConnection(object dto)
        {
            // Rules is upper-cased before lookup, so "move" matches "MOVE". An unknown rule throws
            // KeyNotFoundException, and a null Rules throws NullReferenceException.
            return taskMap[((XSFFileSource)dto).Rules.ToUpper()].TestConnection(dto);
        }

        /// <summary>
        /// These paths are read on every Input and Output call. Input uses SourceCopy and Extract,
        /// and Output uses SourceCopy and Overwrite.
        /// </summary>
        public string WorkPathSourceCopy { get; set; }
        public string WorkPathExtract { get; set; }
        public string WorkPathOverwrite { get; set; }

        public void Input(object dto)
        {
            taskMap[((XSFFileSource)dto).Rules.ToUpper()].Input(dto, WorkPathSourceCopy, WorkPathExtract);
        }

        public void Output(object dto)
        {
            taskMap[((XSFFileSource)dto).Rules.ToUpper()].Output(dto, WorkPathSourceCopy, WorkPathOverwrite);
        }
    }
}
