/*
 * Decides path and origin routing from raw strings and turns configured parallelism strings into
 * ParallelOptions. Where a decision depends on the database type, it loads NormConfig and checks
 * whether the database is SQL Express. Parallelism values given as "Auto" or left empty mean
 * unlimited (-1), except on the non-RAW path, which uses 1 on SQL Express.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Web.Helpers;
using torsatra.Common.Configuration;
using torsatra.Common.Model;
using SOLDERALog;
using System.Threading;
using System.Threading.Tasks;

namespace SOLDERA.Common.API.StreamAdapter.StatementUp
{
    public static class SuggestionsHelper
    {

        /// <summary>
        /// Use when decide anything about file system path
        /// </summary>        
        public static bool IsFileSystem( string origin ) {
            try {
                // The constructor throws for null or otherwise invalid paths, and that case
                // returns false.
                new DirectoryInfo( origin );
                // Windows rejects these characters in a path, so a JSON connection is no folder;
                // Mono on Linux accepts them.
                return origin.IndexOfAny( new[] { '"', '<', '>', '|' } ) < 0;
            }
            catch {
                return false;
            }
        }


        public static bool IsAPIOriginPath( string origin, string redirect )
        {
            // The check is a case-sensitive substring match on redirect only; origin is not
            // consulted.
            if ( redirect != null && redirect.Contains( "API_ORIGIN" ) ) return true;
            return false;
        }

        public static bool IsRedirect2OriginPath( string origin, string redirect )
        {
            // "ORIGIN" also matches "API_ORIGIN". Without a marker, the result comes from the
            // local-drive test, where a null or invalid origin throws.
            if ( redirect != null && redirect.Contains( "ORIGIN" ) ) return true;              
            return SourceAccessor.IsLocalFilePath( new DirectoryInfo( origin ) );
        }

        public static bool IsSQLExpress() {
            try {
                // Any failure while loading or reading the configuration gives false.
                dynamic conf = NormConfig.Load();
                return conf.Instance.Normalize.DatabaseType == NDBDatabasetype.SQLExpress;
            } catch { return false; }
        }

        public static bool IsSQLExpress( string question_EXPRESS ) {
            
            // The configuration is consulted only when an EXPRESS value is supplied.
            return string.IsNullOrEmpty(question_EXPRESS) ? false : IsSQLExpress();
        }


        public static ParallelOptions RecommendParallelOptions( this string question, string question_EXPRESS, CancellationTokenSource cts = null )
        {
            // The EXPRESS value is used only when it is non-empty and the database is SQL Express.
            // Example: with question "4" and EXPRESS "1" on SQL Express, the limit is 1; otherwise
            // it is 4. A non-numeric value other than "Auto" throws FormatException.
            var result = new ParallelOptions {
                MaxDegreeOfParallelism = RecommendMDOP_20FilesSOLDERABased_RAW( IsSQLExpress( question_EXPRESS ) ? question_EXPRESS : question )
            };
            if ( cts != null ) result.CancellationToken = cts.Token;

            // IsSQLExpress runs again here, which loads the configuration a second time.
            SOLDERALog.SOLDERALogger.DEFAULT.InfoFormat("CPU units detected. IsSQLExpress={0} ,MaxDegreeOfParallelism={1} .", 
                IsSQLExpress( question_EXPRESS ), result.MaxDegreeOfParallelism );

            return result;

        }

        public static ParallelOptions RecommendParallelOptions( this ParallelOptions question, string logFormatMDOP ) {
            // Caller-supplied options are returned unchanged; new ones are built only for null.
            var parallelOptions = RecommendPOS_20FilesSOLDERABased( question );
            SOLDERALog.SOLDERALogger.DEFAULT.InfoFormat( logFormatMDOP, parallelOptions.MaxDegreeOfParallelism );
            return parallelOptions;
        }

        public static int RecommendParallelMDOP( string question ) {
            return RecommendMDOP_20FilesSOLDERABased( question);
        }


        /// <summary>
        /// Recommending Basis: SOLDERA already released
        /// </summary>
        public static int RecommendMDOP_20FilesSOLDERABased ( string question )
        { 
            // "Auto" or empty gives 1 on SQL Express and otherwise -1, which ParallelOptions
            // treats as no limit.
            return ! String.IsNullOrEmpty( question ) && question != "Auto"
                        ? int.Parse(question)
                        : ( ! IsSQLExpress() ? -1 : 1);
        }

        /// <summary>
        /// Recommending Basis: SOLDERA already released
        /// </summary>
        public static int RecommendMDOP_20FilesSOLDERABased_RAW( string question ) {
            return !string.IsNullOrEmpty( question ) && question != "Auto"
                        ? int.Parse( question )
                        : -1;
        }


        public static ParallelOptions RecommendPOS_20FilesSOLDERABased ( ParallelOptions question ) {
            // Assigning to the parameter has no effect outside; only the returned value matters.
            return question = question ?? new ParallelOptions{ MaxDegreeOfParallelism = RecommendMDOP_20FilesSOLDERABased( "Auto" ) };
        }
    }
}
