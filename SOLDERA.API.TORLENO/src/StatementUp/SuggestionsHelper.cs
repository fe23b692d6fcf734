/*
 * Answers configuration questions for the transforms: whether a redirect targets an origin path,
 * and how many parallel workers to use. Parallelism text is either a number or "Auto". For "Auto"
 * or empty text, the database type from NormConfig limits work to one worker on SQL Express;
 * otherwise -1 leaves it unbounded.
 */
using torsatra.Common.Configuration;
using torsatra.Common.Model;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace SOLDERA.API.TORLENO.StatementUp
{
	public static class SuggestionsHelper
	{
		#region Path of Outgo

		public static bool IsAPIOriginPath(string origin, string redirect)
		{
			if (redirect != null && redirect.Contains("API_ORIGIN"))
				return true;

			return false;
		}

		public static bool IsRedirect2OriginPath(string origin, string redirect)
		{
			// "ORIGIN" also matches "API_ORIGIN". Without that marker, a local non-network origin
			// directory still counts as an origin path.
			if (redirect != null && redirect.Contains("ORIGIN"))
				return true;

			return SourceAccessor.IsLocalFilePath(new DirectoryInfo(origin));
		}



		#endregion

		public static bool IsSQLExpress()
		{
			try
			{
				// Any failure loading the configuration reports false.
				var cfg = NormConfig.Load();
				return cfg.Instance.Normalize.DatabaseType == NDBDatabasetype.MSSQLExpress;
			}
			catch
			{
				return false;
			}
		}

		public static bool IsSQLExpress(string question_EXPRESS)
		{
			if (string.IsNullOrEmpty(question_EXPRESS))
				return false;
			return IsSQLExpress();
		}

		#region ParallelOptions
		public static ParallelOptions RecommendParallelOptions(string question, string question_EXPRESS, CancellationTokenSource cts)
		{
			// When question_EXPRESS is set and the database is SQL Express, it overrides question.
			// With question "8" and question_EXPRESS "2", the result is 2 on Express and 8
			// elsewhere. The RAW parse skips the Express check, so "Auto" gives -1.
			var result = new ParallelOptions
			{
				MaxDegreeOfParallelism = SuggestionsHelper.RecommendMDOP_20XSFSBDNABased_RAW(IsSQLExpress(question_EXPRESS) ? question_EXPRESS : question)
			};
			if (cts != null)
			{
				var ctsToken = cts.Token;
				result.CancellationToken = cts.Token;
			}

			SOLDERALog.SOLDERALogger.DEFAULT.InfoFormat("CPU units detected. IsSQLExpress={0} ,MaxDegreeOfParallelism={1} .", IsSQLExpress(question_EXPRESS), result.MaxDegreeOfParallelism);
			return result;
		}

		public static ParallelOptions RecommendParallelOptions(ParallelOptions question, string logFormatMDOP)
		{
			var result = RecommendPOS_20XSFSBDNABased(question);

			SOLDERALog.SOLDERALogger.DEFAULT.InfoFormat(logFormatMDOP, result.MaxDegreeOfParallelism);

			return result;
		}
		#region test

		public static class SuggestionsHelperUnitTest1
		{
			public static void Test_RecommendMDOP_20XSFSBDNABased()
			{
                var result = RecommendMDOP_20XSFSBDNABased("Auto");
			}
		}

		#endregion

		public static int RecommendParallelMDOP(string question)
		{
			return RecommendMDOP_20XSFSBDNABased(question);
		}

		public static int RecommendMDOP_20XSFSBDNABased(string question)
		{
			// Any text other than empty or "Auto" must be an integer, or int.Parse throws
			// FormatException.
			if (!string.IsNullOrEmpty(question) && question != "Auto")
			{
				return int.Parse(question);
			}

			//20XSF
			if (IsSQLExpress())
			{
				return 1;
			}

			return -1;
		}

		public static int RecommendMDOP_20XSFSBDNABased_RAW(string question)
		{
			if (!string.IsNullOrEmpty(question) && question != "Auto")
			{
				return int.Parse(question);
			}
			return -1;
		}

        public static ParallelOptions RecommendPOS_20XSFSBDNABased(ParallelOptions question)
        {
            // A supplied ParallelOptions is returned unchanged.
            var result = question ?? new ParallelOptions
            {
                MaxDegreeOfParallelism = RecommendMDOP_20XSFSBDNABased("Auto")
            };

            return result;
        }

		#endregion
	}
}
