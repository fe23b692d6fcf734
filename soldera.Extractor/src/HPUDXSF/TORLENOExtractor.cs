/*
 * Runs one TORLENO task session end to end and reports each stage through the ExtractorEventHandle
 * event. InvokeTask builds a TORLENOTaskBussiness, starts a session to get its id and extracts
 * into that session's extract folder. It then zips every file found there into zipOutput. Finally
 * it calls Output, which writes the source back and removes the session work folders. The macro
 * replacement used for the config comes from the extractor argument, not from this instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SOLDERA.Common.API;
using SOLDERA.Common.API.StreamAdapter.ColliderTransform;

using System.Xml.Serialization;
using System.Xml.Schema;
using torsatra.Common.DTO.Jober;
using torsatra.Common.DTO.Jober.DataSource;
using torsatra.Common.Util;

using System.Xml.Linq;


using SOLDERALog;
using soldera.Extractor.DTO;
using soldera.Extractor.Util;
using soldera.Extractor.I18N;

namespace soldera.Extractor.HPUDXSF
{
	public class TORLENOExtractor
	{
		private InstanceContext instanceContext;

		private ExtractorProgress m_extractorUpdateEventProcessor;

		public TORLENOExtractor()
		{
			// The lambda reads the field each time it is called, so handlers added after
			// construction are still seen by the context.
			instanceContext = new InstanceContext(() => m_extractorUpdateEventProcessor);
		}

		/// <summary>
		/// see soldera.Extractor.Util.InstanceContext.ReplaceConfigMacro.
		/// </summary>
		public string ReplaceConfigMacro(string configText)
		{
			// The out value from the context is discarded; only the replaced text is returned.
			Action<string, Exception, int> _;
			return instanceContext.ReplaceConfigMacro(configText, out _);
		}

		public event ExtractorProgress ExtractorEventHandle
		{
			add
			{
				// Locking keeps concurrent add and remove calls from losing each other's
				// delegates.
				lock (this)
				{
					m_extractorUpdateEventProcessor = (ExtractorProgress)Delegate.Combine(m_extractorUpdateEventProcessor, value);
				}
			}
			remove
			{
				lock (this)
				{
					m_extractorUpdateEventProcessor = (ExtractorProgress)Delegate.Remove(m_extractorUpdateEventProcessor, value);
				}
			}
		}

		/// <summary>
		/// Extracts data from the given source, compresses the extracted files
		/// into the zip output and then writes the source back.
		/// </summary>
		public void InvokeTask(string xsfPuzzleConfig, APITaskDTO apiTaskDTO, string zipOutput, TORLENOExtractor extractor)
		{
			Func<string, string> replaceConfigMacro = extractor.ReplaceConfigMacro;

			TORLENOTaskBussiness taskBussiness = new TORLENOTaskBussiness(xsfPuzzleConfig, AppDomain.CurrentDomain.BaseDirectory, replaceConfigMacro);

			// The delegate is invoked without a null check, so at least one handler must be
			// subscribed before InvokeTask is called.
			m_extractorUpdateEventProcessor(new ExtractorActionEventArgs("new HPUDXSF task session", ExtractorState.ExportStarted));
			int sessionId = taskBussiness.Start(apiTaskDTO);
			m_extractorUpdateEventProcessor(new ExtractorActionEventArgs(string.Format("HPUDXSF task session created:{0}", sessionId), ExtractorState.ExportStarted));

			m_extractorUpdateEventProcessor(new ExtractorActionEventArgs(string.Format("HPUDXSF task session start extract:{0}", sessionId), ExtractorState.ExportStarted));
			string path = taskBussiness.Input(sessionId, apiTaskDTO);
			m_extractorUpdateEventProcessor(new ExtractorActionEventArgs(string.Format("HPUDXSF task session end extract:{0}", sessionId), ExtractorState.ExportFinished));

			m_extractorUpdateEventProcessor(new ExtractorActionEventArgs(string.Format("extraction start compress:{0}", sessionId), ExtractorState.CompressStarted));
			using (torsatra.Common.Util.ZipUtil zip = new torsatra.Common.Util.ZipUtil(zipOutput))
			{
				// Directory.GetFiles lists only the top level, so files in subfolders of the
				// extract folder are not zipped.
				foreach (var file in Directory.GetFiles(taskBussiness.GetWorkPathExtract(sessionId)))
				{
					m_extractorUpdateEventProcessor(new ExtractorActionEventArgs(string.Format("extraction compressing:{0}", file), ExtractorState.Compressing));
					zip.ZipFiles(file);
				}
			}
			m_extractorUpdateEventProcessor(new ExtractorActionEventArgs(string.Format("extraction end compress:{0}", sessionId), ExtractorState.CompressFinished));

			// Output must follow the zip step because it deletes the extract folder along with the
			// other work folders.
			taskBussiness.Output(sessionId, apiTaskDTO);
			m_extractorUpdateEventProcessor(new ExtractorActionEventArgs(string.Format("HPUDXSF task session end:{0}", sessionId), ExtractorState.CompressFinished));
		}
	}
}
