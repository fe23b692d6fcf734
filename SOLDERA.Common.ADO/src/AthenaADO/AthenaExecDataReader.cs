/*
 * Exposes Athena query results through the DbDataReader interface. A background task fetches pages
 * with GetQueryResults and passes rows one at a time to the caller's thread. The constructor
 * starts that task and blocks until the first page has set the column list and ordinals, or else
 * rethrows the failure. From then on, Read and the task trade each row through ManualResetEvents:
 * Read signals a request and waits, and the task stores rowCursored and signals a response. When
 * ROW_VALUE_Name is set, rows are buffered into blocks that share one value in that column, and
 * each block is handed out once the value changes or the results end. A failed page request is
 * retried after reloading the client, or, on traffic errors, after a pause and possibly with a
 * smaller page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Data.Common;
using Amazon.Athena.Model;
using Athena;
using System.Threading.Tasks;
using System.Threading;
using SOLDERALog;
using Newtonsoft.Json;

namespace SOLDERA.Common.ADO.AthenaADO
{
    /// <summary>
    /// Walks the fields of the reader's current row, not its rows. MoveNext moves a column index up
    /// from -1 and stops at FieldCount, and Current reads that column through the reader's indexer.
    /// </summary>
    public class AthenaExecDataReaderEnumerator : IEnumerator
    {
        int index = -1;

        AthenaExecDataReader reader;

        public AthenaExecDataReaderEnumerator(AthenaExecDataReader reader)
        {
            this.reader = reader;
        }

        #region IEnumerator メンバ

        public object Current
        {
            get { return reader[index]; }
        }

        public bool MoveNext()
        {
            index++;
            return index < reader.FieldCount;
        }

        public void Reset()
        {
            index = -1;
        }

        #endregion
    }

    public class AthenaExecDataReader : DbDataReader
    {
        AthenaExecReaderConfig readerConfig;

        /// <summary>
        /// If the constructing thread is aborted during setup, the reader is closed, which also
        /// closes the connection's client.
        /// </summary>
        void Instance(AthenaExecReaderConfig readerConfig)
        {
            try
            {
                InstanceInternal(readerConfig);
            }
            catch (ThreadAbortException ex)
            {
                SOLDERALogger.DEFAULT.Warn("Thread of the Reader lives is aborted, closing the Reader.",ex);
                Close();
            }
        }

        void InstanceInternal(AthenaExecReaderConfig readerConfig)
        {
            this.readerConfig = readerConfig;

            // Starting states: the page gate is open and the response is set, so nothing blocks
            // early; no row has been requested yet; and the constructor stays held until the first
            // page arrives.
            eventRowNextReleases = new ManualResetEvent(true);
            eventRowReadResponse = new ManualResetEvent(true);
            eventRowReadRequests = new ManualResetEvent(false);
            eventInstanceRelease = new ManualResetEvent(false);
            // The task does all page fetching. It sets eventInstanceRelease after the first page
            // on both success and failure, so the constructor's wait ends either way.
            new Task(ReadInBackground).Start();
            eventInstanceRelease.WaitOne();
            // A failed first page is rethrown on the constructor's thread, so creating the reader
            // fails.
            if (readInBackgroundException != null)
            {
                throw readInBackgroundException;
            }
        }


        /// <summary>
        /// The row most recently handed over by the background task. Both indexers read it.
        /// </summary>
        Row rowCursored;
        /// <summary>
        /// Reset while the task fetches the next page, so NextResult waits until nextResultCursored
        /// reflects that page.
        /// </summary>
        ManualResetEvent eventRowNextReleases;
        /// <summary>
        /// Set by the task after it stores a row, at the end of the data, or on failure. ReadCore
        /// waits on it.
        /// </summary>
        ManualResetEvent eventRowReadResponse;
        /// <summary>
        /// Set by ReadCore to ask for a row. The task resets it when it takes the request, so if it
        /// stays set, no row was delivered.
        /// </summary>
        ManualResetEvent eventRowReadRequests;
        ManualResetEvent eventInstanceRelease;

        /// <summary>
        /// The ROW_VALUE of the block most recently handed out. It starts empty and feeds
        /// ${SKIP_ROW_VALUE}.
        /// </summary>
        string ROW_VALUE_Block_RELEASE = "";

        /// <summary>
        /// True while more rows may follow. It turns false when the first page has no data rows or
        /// the stream ends.
        /// </summary>
        bool nextResultCursored;
        List<ColumnInfo> columnsCursored;
        List<string> columnNameList;
        Dictionary<string, int> ordinalsCursored;

        Exception readInBackgroundException;
        /// <summary>
        /// Rows handed to the caller. It is checked against DEBUG_MaxReadCount, logged on Close and
        /// used as ${SKIP_ROW_COUNT}.
        /// </summary>
        int dataRowReadCount;

        /// <summary>
        /// Rows of the ROW_VALUE block being collected. The list is swapped for a new one when the
        /// block is handed out.
        /// </summary>
        List<Row> rowsCurrentBlock = new List<Row>();
        bool closed;

        public AthenaExecDataReader(AthenaExecReaderConfig readerConfig)
        {
            Instance(readerConfig);
        }
        #region Additional attributes

        public AthenaExecReaderConfig ReaderConfig
        {
            get
            {
                return readerConfig;
            }
        }

        #endregion


        /// <summary>
        /// Every value is the raw VarCharValue text, and the typed getters below convert it with
        /// the invariant culture. For example, "3.5" becomes 3.5 through GetDouble.
        /// </summary>
        public override object this[int i]
        {
            get { return rowCursored.Data[i].VarCharValue; }
        }

        /// <summary>
        /// An unknown column name throws KeyNotFoundException from the ordinals dictionary.
        /// </summary>
        public override object this[string name]
        {
            get { return rowCursored.Data[ordinalsCursored[name]].VarCharValue; }
        }

        public override int Depth
        {
            get { return 0; }
        }

        public override bool IsClosed
        {
            get { return closed; }
        }

        public override int RecordsAffected
        {
            get { return -1; }
        }

        public override int FieldCount
        {
            get { return columnsCursored.Count; }
        }

        /// <summary>
        /// Reports true whatever the results are, so only Read tells whether a row exists.
        /// </summary>
        public override bool HasRows
        {
            get { return true; }
        }

        /// <summary>
        /// Setting the request event wakes a background task that is waiting for a request. The
        /// task then sees closed, clears NextToken and stops. A later Read also returns false,
        /// because the request stays set.
        /// </summary>
        public override void Close()
        {
            SOLDERALogger.DEFAULT.Debug("[Thread id="+Thread.CurrentThread.ManagedThreadId+"], AthenaExecDataReader close.");
            rowsCurrentBlock.Clear();
            closed = true;
            eventRowReadRequests.Set();
            var client = readerConfig.Connection.AmazonClient;
            client.Close();
            SOLDERALogger.DEFAULT.Info("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], " + client.GetType().Name + " Reader read count of rows: " + dataRowReadCount + "\r\n" + client.GetDescribeConnection().GetDisplayName());
            closed = true;
        }

        public override bool GetBoolean(int i)
        {
            return Convert.ToBoolean(this[i], CultureInfo.InvariantCulture);
        }

        public override byte GetByte(int i)
        {
            return Convert.ToByte(this[i], CultureInfo.InvariantCulture);
        }

        public override long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            throw new NotImplementedException("GetBytes Not Implemented");
        }

        public override char GetChar(int i)
        {
            return Convert.ToChar(this[i], CultureInfo.InvariantCulture);
        }

        public override long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            throw new NotImplementedException("GetChars Not Implemented");
        }

        /// <summary>
        /// Derived from the value's runtime type, which is String for any non-null value.
        /// </summary>
        public override string GetDataTypeName(int i)
        {
            return this[i].GetType().Name;
        }

        public override DateTime GetDateTime(int i)
        {
            return Convert.ToDateTime(this[i], CultureInfo.InvariantCulture);
        }

        public override decimal GetDecimal(int i)
        {
            return Convert.ToDecimal(this[i], CultureInfo.InvariantCulture);
        }

        public override double GetDouble(int i)
        {
            return Convert.ToDouble(this[i], CultureInfo.InvariantCulture);
        }

        public override Type GetFieldType(int i)
        {
            return this[i].GetType();
        }

        public override float GetFloat(int i)
        {
            return Convert.ToSingle(this[i], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Text that is not a GUID makes Guid.Parse throw FormatException.
        /// </summary>
        public override Guid GetGuid(int i)
        {
            return Guid.Parse((string)this[i]);
        }

        public override Int16 GetInt16(int i)
        {
            return Convert.ToInt16(this[i], CultureInfo.InvariantCulture);
        }

        public override int GetInt32(int i)
        {
            return Convert.ToInt32(this[i], CultureInfo.InvariantCulture);
        }

        public override Int64 GetInt64(int i)
        {
            return Convert.ToInt64(this[i], CultureInfo.InvariantCulture);
        }

        public override string GetName(int i)
        {
            return columnsCursored[i].Name;
        }

        public override int GetOrdinal(string name)
        {
            return ordinalsCursored[name];
        }

        /// <summary>
        /// Every column is listed with type String, which matches what the indexer returns.
        /// </summary>
        public override DataTable GetSchemaTable()
        {
            DataTable dt = new DataTable();

            dt.Columns.AddRange(new DataColumn[] {
				new DataColumn("ColumnName",	typeof(System.String) ),
				new DataColumn("DataType",		typeof(System.Type) ),
			});
            DataRow rowSchema;

            foreach (var column in columnsCursored)
            {
                rowSchema = dt.NewRow();
                dt.Rows.Add(rowSchema);
                rowSchema["ColumnName"] = column.Name;
                rowSchema["DataType"] = typeof(string);
            }
            return dt;
        }

        public override string GetString(int i)
        {
            string value = (string)this[i];
            return value;
        }

        public override object GetValue(int i)
        {
            return this[i];
        }

        public override int GetValues(object[] values)
        {
            throw new NotImplementedException("GetValues Not Implemented");
        }

        /// <summary>
        /// Always false, so null checks have to test the value itself.
        /// </summary>
        public override bool IsDBNull(int i)
        {
            return false;
        }

        /// <summary>
        /// Read uses this as a gate. It waits while the task fetches a next page, then reports
        /// whether rows may still follow. A DEBUG_NextResult hook replaces this logic entirely.
        /// </summary>
        public override bool NextResult()
        {
            if (readerConfig.DEBUG_NextResult != null)
            {
                return readerConfig.DEBUG_NextResult(this);
            }

            eventRowNextReleases.WaitOne();
            return nextResultCursored;
        }

        public override bool Read()
        {
            if (!NextResult())
            {
                return false;
            }
            ReadCore();
            // If the task took the request, it reset the event and a row is in rowCursored. If the
            // event is still set (data exhausted, or Close was called), Read returns false.
            return !eventRowReadRequests.WaitOne(0);
        }

        /// <summary>
        /// A stored background failure is thrown both before and after the handshake. The response
        /// is reset before the request is set, so the wait can't pass on the previous row's signal.
        /// </summary>
        void ReadCore()
        {
            if (readerConfig.DEBUG_ReadCore != null)
            {
                readerConfig.DEBUG_ReadCore(this);
            }
            if (readInBackgroundException != null)
            {
                throw readInBackgroundException;
            }

            eventRowReadResponse.Reset();
            eventRowReadRequests.Set();
            eventRowReadResponse.WaitOne();
            if (readInBackgroundException != null)
            {
                throw readInBackgroundException;
            }
        }

        void ReadInBackground()
        {
            // Set before the first page so that Read calls can proceed unless that page turns out
            // to be empty.
            nextResultCursored = true;

            var getQueryResultsRequest = new GetQueryResultsRequest();
            // A page size of 0 or less leaves MaxResults unset, so the service's default applies.
            if (readerConfig.MaxPageSize > 0)
            {
                getQueryResultsRequest.MaxResults = readerConfig.MaxPageSize;
            }

            getQueryResultsRequest.QueryExecutionId = readerConfig.QueryExecutionId;

            GetQueryResultsResponse getQueryResultsResponse = null;
            try
            {
                getQueryResultsResponse = MakePageRequest(getQueryResultsRequest);
                // Column metadata comes from the first page only, and every later page is read
                // with the same ordinals.
                columnsCursored = getQueryResultsResponse.ResultSet.ResultSetMetadata.ColumnInfo;
                {
                    int index = 0;
                    // ToDictionary enumerates in order, so the captured counter gives each name
                    // its position: columns [id, name] map to {id:0, name:1}. A duplicate column
                    // name throws ArgumentException, which is stored as the failure.
                    ordinalsCursored = columnsCursored.ToDictionary(i => i.Name, i => index++);
                    columnNameList = new List<string>(ordinalsCursored.Keys);
                }

                // A first page with zero or one row is treated as having no data, and every Read
                // then returns false at once.
                if (getQueryResultsResponse.ResultSet.Rows.Count <= 1)
                {
                    nextResultCursored = false;
                }
            }
            catch (Exception ex)
            {
                // The failure is stored with its stack trace, and the constructor is released so
                // it can rethrow it. The rethrow ends the task.
                readInBackgroundException = new Exception("ReadInBackgroundException:" + ex.StackTrace, ex);
                eventInstanceRelease.Set();
                throw;
            }
            eventInstanceRelease.Set();

            // The current block value is carried from page to page, so a block that crosses a page
            // boundary stays one block.
            string ROW_VALUE_Block = "";
            while (true)
            {
                try
                {
                    ROW_VALUE_Block = RowsInBackground(getQueryResultsResponse, ROW_VALUE_Block);
                }
                catch (Exception ex)
                {
                    readInBackgroundException = new Exception("ReadInBackgroundException:" + ex.StackTrace, ex);
                    // The response is set so that a waiting ReadCore wakes up and throws the
                    // stored failure.
                    eventRowReadResponse.Set();
                    throw;
                }

                // NextToken is null on the last page, or after Close or DEBUG_MaxReadCount cleared
                // it.
                if (getQueryResultsResponse.NextToken == null)
                {
                    break;
                }
                // Closing the gate makes NextResult wait until the next page has settled
                // nextResultCursored.
                eventRowNextReleases.Reset();
                getQueryResultsRequest.NextToken = getQueryResultsResponse.NextToken;
                try
                {
                    getQueryResultsResponse = MakePageRequest(getQueryResultsRequest);
                }
                catch (Exception ex)
                {
                    readInBackgroundException = new Exception("ReadInBackgroundException:" + ex.StackTrace, ex);
                    // Both waits are released so that the caller sees the failure instead of
                    // blocking.
                    eventRowNextReleases.Set();
                    eventRowReadResponse.Set();
                    throw;
                }
                // An empty page ends the loop. Without grouping, no rows remain. With grouping,
                // nextResultCursored stays true so the buffered last block can still be read.
                if (getQueryResultsResponse.ResultSet.Rows.Count == 0)
                {
                    if (string.IsNullOrEmpty(readerConfig.ROW_VALUE_Name))
                    {
                        nextResultCursored = false;
                    }
                    eventRowNextReleases.Set();
                    break;
                }
                eventRowNextReleases.Set();
            }
            // Hands out the last buffered block. Without grouping the list is empty and this
            // returns at once.
            ExchangeRowsInGroup(getQueryResultsResponse, true);
            // nextResultCursored is cleared before the response is set, so the Read that receives
            // the final row is followed by a Read that returns false.
            nextResultCursored = false;
            eventRowReadResponse.Set();
        }

        /// <summary>
        /// Without ROW_VALUE_Name, the page's rows go straight to the caller. With it, rows are
        /// buffered by value: for A, A, B, the block [A, A] is handed out when B appears,
        /// ROW_VALUE_Block_RELEASE becomes A, and B starts the new block.
        /// </summary>
        string RowsInBackground(GetQueryResultsResponse getQueryResultsResponse, string ROW_VALUE_Block)
        {
            if (string.IsNullOrEmpty(readerConfig.ROW_VALUE_Name))
            {
                var results = getQueryResultsResponse.ResultSet.Rows;
                ExchangeReaderRows(getQueryResultsResponse, results, true, false);
            }
            else
            {
                var results = getQueryResultsResponse.ResultSet.Rows;
                int rowCount = 0;
                foreach (var result in results)
                {
                    // Only the first row of each page is compared with the column names and
                    // skipped when it matches.
                    if (rowCount == 0)
                    {
                        if (columnNameList.SequenceEqual(result.Data.Select(i => i.VarCharValue)))
                        {
                            rowCount++;
                            continue;
                        }
                    }

                    string ROW_VALUE_Cursored = "";
                    try
                    {
                        // If ROW_VALUE_Name is not a column, the lookup fails and is rethrown with
                        // the ordinals and the name.
                        ROW_VALUE_Cursored = result.Data[ordinalsCursored[readerConfig.ROW_VALUE_Name]].VarCharValue;
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("ROW_VALUE read failed. ordinals:" + JsonConvert.SerializeObject(ordinalsCursored) + ".ROW_VALUE_Name:" + readerConfig.ROW_VALUE_Name + ".", ex);
                    }

                    if (ROW_VALUE_Cursored != ROW_VALUE_Block)
                    {
                        ROW_VALUE_Block_RELEASE = ROW_VALUE_Block;
                        ROW_VALUE_Block = ROW_VALUE_Cursored;
                        // Returns false after Close or when DEBUG_MaxReadCount is reached, and the
                        // rest of the page is then skipped.
                        if (!ExchangeRowsInGroup(getQueryResultsResponse, false))
                        {
                            break;
                        }
                    }
                    rowsCurrentBlock.Add(result);
                }
            }
            return ROW_VALUE_Block;
        }

        /// <summary>
        /// The list is swapped before delivery, so rows collected afterwards go into a fresh block.
        /// </summary>
        bool ExchangeRowsInGroup(GetQueryResultsResponse getQueryResultsResponse, bool rowsInLastGroup)
        {
            var rows = rowsCurrentBlock;
            rowsCurrentBlock = new List<Row>();

            return ExchangeReaderRows(getQueryResultsResponse, rows, false, rowsInLastGroup);
        }

        /// <summary>
        /// rowsInAll means a raw page that may start with a header row, while false means a
        /// buffered block. The method returns false only after Close or when DEBUG_MaxReadCount is
        /// reached.
        /// </summary>
        bool ExchangeReaderRows(GetQueryResultsResponse getQueryResultsResponse, List<Row> results, bool rowsInAll, bool rowsInLastGroup)
        {
            bool continueToNextGroup = true;
            int rowCount = 0;
            int rowIndex = 0;
            int totalRowCount = results.Count;
            foreach (var result in results)
            {
                rowIndex++;
                if (rowsInAll)
                {
                    if (rowCount == 0)
                    {
                        if (columnNameList.SequenceEqual(result.Data.Select(i => i.VarCharValue)))
                        {
                            rowCount++;
                            // If the header is the last row in the list, delivery stops without
                            // waiting for a request.
                            if (totalRowCount > rowIndex)
                            {
                                continue;
                            }
                            break;
                        }
                    }
                }


                // One row is handed over per request from ReadCore.
                eventRowReadRequests.WaitOne();
                if (closed)
                {
                    // Clearing NextToken makes the page loop in ReadInBackground stop after this
                    // call.
                    getQueryResultsResponse.NextToken = null;
                    return false;
                }
                // Resetting the request marks the row as taken, which is what Read checks.
                eventRowReadRequests.Reset();
                rowCursored = result;
                dataRowReadCount++;

                if (rowsInAll)
                {
                    // For the final row of the final page, the loop breaks without setting the
                    // response. ReadInBackground then clears nextResultCursored and signals, so
                    // the next Read returns false.
                    if (totalRowCount <= rowIndex)
                    {
                        if (getQueryResultsResponse.NextToken == null)
                        {
                            break;
                        }
                    }
                }
                // Example: with a limit of 10, the 10th row is still delivered, then NextToken is
                // cleared and the same end path runs.
                if (readerConfig.DEBUG_MaxReadCount > 0)
                {
                    if (readerConfig.DEBUG_MaxReadCount <= dataRowReadCount)
                    {
                        continueToNextGroup = false;
                        getQueryResultsResponse.NextToken = null;
                        break;
                    }
                }

                if (!rowsInAll)
                {
                    if (rowsInLastGroup)
                    {
                        // The last row of the last block also takes the end path, so its response
                        // comes after nextResultCursored is cleared.
                        if (totalRowCount <= rowIndex)
                        {
                            break;
                        }
                    }
                }

                // Wakes ReadCore with the row stored in rowCursored.
                eventRowReadResponse.Set();
                rowCount++;
            }
            return continueToNextGroup;
        }

        #region Task MakePageRequest


        /// <summary>
        /// A first attempt starts with a retry count of 0.
        /// </summary>
        GetQueryResultsResponse MakePageRequest(GetQueryResultsRequest getQueryResultsRequest)
        {
            return MakePageRequest(getQueryResultsRequest, 0);
        }

        /// <summary>
        /// MaxResults is reset on the first attempt when a page size is set. Query time is added to
        /// the reader, command and connection totals.
        /// </summary>
        GetQueryResultsResponse MakePageRequest(GetQueryResultsRequest getQueryResultsRequest, int count)
        {
            // Traffic retries can lower MaxResults on the request object, which is reused for
            // later pages. A new page therefore starts at full size, while retries of the same
            // page keep the lowered value.
            if (count == 0 && readerConfig.MaxPageSize > 0)
            {
                getQueryResultsRequest.MaxResults = readerConfig.MaxPageSize;
            }
            try
            {
                if (readerConfig.DEBUG_MakePageRequest_Begin != null)
                {
                    readerConfig.DEBUG_MakePageRequest_Begin(this);
                }
                
                // Only the service call is timed. The elapsed time is added to the reader's, the
                // command's and the connection's totals.
                var sw = new System.Diagnostics.Stopwatch();
                sw.Start();
                var result = readerConfig.Connection.AmazonClient.GetQueryResultsResponse(getQueryResultsRequest);
                var ts = sw.Elapsed;
                sw.Stop();
                readerConfig.DEBUG_TimeSpanQuery += ts;
                readerConfig.AthenaCommand.CommandConfig.DEBUG_TimeSpanQuery += ts;
                ((AthenaConnection)readerConfig.AthenaCommand.Connection).ConnectionConfig.DEBUG_TimeSpanQuery += ts;
                
                return result;
            }
            catch (Exception ex)
            {
                // Connection errors lead to a client reload and a retry, and traffic errors to a
                // pause and a retry. Any other error is rethrown unchanged.
                if (AthenaConnection.SugguestRetryConnection(ex))
                {
                    return ResumePageByRequest(getQueryResultsRequest, count + 1, ex);
                }
                else if (AthenaConnection.SugguestRetryTraffic(ex))
                {
                    return ResumePageByTraffic(getQueryResultsRequest, count + 1, ex);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Attempts 1 and 2 keep the full page size, and from attempt 3 on the size is halved: 1000
        /// becomes 500. Each retry waits 30 seconds first.
        /// </summary>
        GetQueryResultsResponse ResumePageByTraffic(GetQueryResultsRequest getQueryResultsRequest, int count, Exception ex)
        {
            int maxRetryCount = AthenaConnectionConfig.GetMaxRetryCount();
            if (maxRetryCount < count)
            {
                throw new Exception("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], traffic exception detected, and resume exceeds max retry count.", ex);
            }
            else
            {
                // A page size of 0 or less leaves MaxResults unset; halving never goes below 1.
                if (count < 3 && readerConfig.MaxPageSize > 0)
                {
                    getQueryResultsRequest.MaxResults = readerConfig.MaxPageSize;
                }
                else if (readerConfig.MaxPageSize > 0)
                {
                    getQueryResultsRequest.MaxResults = Math.Max(1, readerConfig.MaxPageSize / 2);
                }
                SOLDERALogger.DEFAULT.Warn("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], traffic exception detected, resume reading by re-communication. set getQueryResultsRequest MaxResults=" + getQueryResultsRequest.MaxResults + ". resume reading at retry of " + count + ". In next 0.5 minutes.", ex);
                Thread.Sleep(TimeSpan.FromMinutes(0.5));
                return MakePageRequest(getQueryResultsRequest, count);
            }
        }

        GetQueryResultsResponse ResumePageByRequest(GetQueryResultsRequest getQueryResultsRequest, int count, Exception ex)
        {
            return ResumePageByADCredentials(getQueryResultsRequest, count, ex);
        }

        /// <summary>
        /// The client is reloaded and the same request is sent again. It keeps its NextToken, so
        /// the same page is fetched.
        /// </summary>
        GetQueryResultsResponse ResumePageByADCredentials(GetQueryResultsRequest getQueryResultsRequest, int count, Exception ex)
        {
            int maxRetryCount = AthenaConnectionConfig.GetMaxRetryCount();
            if (maxRetryCount < count)
            {
                throw new Exception("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], connection expired detected, and resume exceeds max retry count.", ex);
            }
            else
            {
                SOLDERALogger.DEFAULT.Warn("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], connection expired detected, resume reading by re-connect. resume reading at retry of " + count + ".", ex);
                readerConfig.Connection.ReloadClient(ex);
                return MakePageRequest(getQueryResultsRequest, count);
            }
        }

        /// <summary>
        /// Needs ROW_VALUE_Name or ROW_VERSION_Name. The command is reloaded with placeholder
        /// values, and reading restarts from the first page of the execution that readerConfig then
        /// holds.
        /// </summary>
        GetQueryResultsResponse ResumePageByCommand(GetQueryResultsRequest getQueryResultsRequest, int count, Exception ex)
        {
            if (string.IsNullOrEmpty(readerConfig.ROW_VALUE_Name) && string.IsNullOrEmpty(readerConfig.ROW_VERSION_Name))
            {
                throw new Exception("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], connection expired detected, and resume is not impletmented as ROW_VALUE_Name / ROW_VERSION_Name is not detected.", ex);
            }

            int maxRetryCount = AthenaConnectionConfig.GetMaxRetryCount();
            if (maxRetryCount < count)
            {
                throw new Exception("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], connection expired detected, and resume exceeds max retry count", ex);
            }
            else
            {
                SOLDERALogger.DEFAULT.Warn("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], connection expired detected, resume reading by re-connect and new query or starts with last rows. resume reading at retry of " + count + ".", ex);
                Dictionary<string, string> replacementAddits = new Dictionary<string, string>
                    {
                        {"${SKIP_ROW_COUNT}", dataRowReadCount.ToString()},
                        {"${SKIP_ROW_VALUE}", "'" + (ROW_VALUE_Block_RELEASE ?? "").Replace("'", "''") + "'"},
                        {"${PUT_ROW_VERSION}", readerConfig.ROW_VERSION_Name}
                    };
                // The partly collected block is dropped, because the new query resumes from the
                // last handed-out block.
                rowsCurrentBlock.Clear();


                readerConfig.Command.ReloadCommand(this, replacementAddits, ex);

                // QueryExecutionId is read again after ReloadCommand, and NextToken is cleared so
                // the first page of that execution is fetched.
                getQueryResultsRequest.QueryExecutionId = readerConfig.QueryExecutionId;
                getQueryResultsRequest.NextToken = null;
                return MakePageRequest(getQueryResultsRequest, count);
            }
        }

        #endregion Task MakePageRequest


        /// <summary>
        /// Enumerates the fields of the current row, as AthenaExecDataReaderEnumerator does.
        /// </summary>
        public override IEnumerator GetEnumerator()
        {
            return new AthenaExecDataReaderEnumerator(this);
        }
    }
}
