/*
 * Writes a curve's position column and its non-cumulative value columns to a quoted, delimited
 * UTF-16 text file on a thread-pool thread. Progress, errors and completion are reported through
 * events. Visit copies the columns on the caller's thread and then queues ExportToCsvFileProc.
 * That method writes a header row and then one row per value index. Cancel and SmoothFeedback may
 * be set from another thread while the worker reads them. ExportFinished is raised from the
 * worker's finally block, so it also follows a cancelled or failed export.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using CurveData;
using CurveData.Interface;
using System.Threading;

namespace Curve.Export
{
	public class ExportVisitor : IVisitor
	{
        public event EventHandler<ExportFinishedEventArgs> ExportFinished;

        public event EventHandler<ProgressEventArgs> StepProgressed;

        public event EventHandler<ExceptionEventArgs> ExceptionWasThrown;

        public bool SmoothFeedback
	    {
	        get { return smoothFeedback; }
	        set { smoothFeedback = value; }
	    }

	    /// <summary>
	    /// Volatile because callers may set it while the worker reads it for each field; when
	    /// false, progress is sent only once per written row.
	    /// </summary>
	    private volatile bool smoothFeedback = true;

	    private string InvalidValue = string.Empty;

		private String file;
		private String fieldDelimiter;
		/// <summary>
		/// Total number of cells to write, summed by CopyData over the copied columns; SendFeedback
		/// divides by it.
		/// </summary>
		private int fieldsToExport;

		/// <summary>
		/// Holds step counts from CopyData and the header write as well as percentages from
		/// SendFeedback; Visit does not reset it.
		/// </summary>
		private int currentProgress = 0;

		/// <summary>
		/// Set by Cancel from any thread and polled by the worker once per row.
		/// </summary>
		private volatile bool cancelRequested = false;
		
		public ExportVisitor(String file, String fieldDelimiter)
		{
			this.file                  = file;
			this.fieldDelimiter = fieldDelimiter;
		}

		/// <summary>
		/// Positions are added first so they form the first column, followed by each value set
		/// whose Cumulation is false, in curve order.
		/// </summary>
		private List<CCValues> CopyData(ICurve curve)
		{
			var result = new List<CCValues>();

			var posbuffer = curve.Positions.Clone();

			result.Add(posbuffer);

			fieldsToExport += posbuffer.Values.Length;

			foreach (var value in curve.Values)
			{
				if (!value.Cumulation)
				{
					var buffer = value.Clone();

					result.Add(buffer);

					fieldsToExport += buffer.Values.Length;
				}
			}

			OnStepProgressed(++currentProgress);

			return result;
		}

		private void ExportToCsvFileProc(object state)
		{
			// Set in the catch so the finally block deletes the partly written file.
			bool exceptionOders = false;
			var data = state as List<CCValues>;
			if (data == null)
			{
			    throw new DataExportException("no data for csv-export given");
			}

		    StreamWriter sw = null;

			try
			{
				// FileMode.Create truncates an existing file, and Encoding.Unicode writes UTF-16
				// with a byte order mark.
				sw = new StreamWriter(new FileStream(file, FileMode.Create), Encoding.Unicode);

				// With no columns the file is left empty, but finally still closes it and raises
				// ExportFinished.
				if (data.Count == 0)
				{
				    return;
				}

			    var sb = new StringBuilder();

			    for (int fieldCounter = 0; fieldCounter < data.Count; fieldCounter++)
			    {
			        // Each header cell is quoted and followed by the delimiter, including the last
			        // one, because the header line is written untrimmed.
			        sb.Append("\"" + data[fieldCounter].DisplayName + "\"" + fieldDelimiter);
			    }

			    sw.WriteLine(sb.ToString());

				OnStepProgressed(++currentProgress);

                int j = 0, fieldsExported = 0;
                bool moreRows = true;

				// j is the row index, and a pass in which no column still has a value at j ends
				// the loop without writing a line. For columns of lengths 3 and 1, rows 0 to 2 are
				// written, with an empty quoted cell for the second column in rows 1 and 2, and
				// the fourth pass stops.
				while (moreRows)
				{
					var buffer = new StringBuilder();
					moreRows = false;

					for (int i = 0; i < data.Count; i++)
					{
						if (j < data[i].Values.Length)
						{
							moreRows = true;

						    var value = data[i].Axis.Scale.GetInternal(data[i].Values[j]);

                            buffer.Append("\"" + data[i].Axis.Scale.FormatStandard(value) + "\"" + fieldDelimiter);

							fieldsExported++;

							if(smoothFeedback)
                                SendFeedback(fieldsExported);
						}
						else
                            buffer.Append("\"\"" + fieldDelimiter);
					}

					// Cancellation is noticed only after a whole row is built; returning here
					// leaves finally to close and delete the file.
					if (cancelRequested)
					{
					    return;
					}

					if (moreRows)
					{
                        // Drops the last character, which is the trailing delimiter when the
                        // delimiter is one character long.
                        sw.WriteLine(buffer.ToString(0, buffer.Length - 1));
					    // Progress is sent once per row even when smoothFeedback is off.
					    SendFeedback(fieldsExported);
					}

                    j++;
				}
			}
			catch (Exception ex)
			{
			    // The error is reported through ExceptionWasThrown rather than rethrown, because
			    // an exception escaping a thread-pool work item would end the process.
			    exceptionOders = true;
                OnExceptionWasThrown(new DataExportException("Error while writing to file '" + file + 
                                                             "'. See InnerException", ex));
			    return;
			}
			finally
			{
			    if (sw != null)
			    {
			        sw.Flush();
			        sw.Close();
			    }
                
                // The file is deleted only after it is closed, so a cancelled or failed export
                // leaves no partial file; a failed delete is ignored.
                if (cancelRequested || exceptionOders) 
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch
                    {
                        // ignored
                    }
                }
			    
                OnExportFinished();
			}
		}

	    private void ThrowException(Exception ex)
	    {
	    }


        /// <summary>
        /// Sends a progress feedback.
        /// </summary>
        /// <param name="fieldsExported">Number of exported fields</param>
        private void SendFeedback(int fieldsExported)
        { 
            // Percentage of cells written, so 100 of 250 gives 40. An event is raised only when
            // this value exceeds currentProgress, so reported progress never moves backward.
            int progress = (int)(((float)fieldsExported / (float)fieldsToExport) * 100f);

            if (progress > currentProgress)
            {
                currentProgress = progress;
                OnStepProgressed(currentProgress);
            }
        }

	    public void Cancel()
	    {
	        cancelRequested = true;
	    }

        protected virtual void OnExportFinished()
        {
            if (ExportFinished != null)
            {
                // pack singlecast-eventhandlers
                foreach (EventHandler<ExportFinishedEventArgs> handler in ExportFinished.GetInvocationList())
                {
                    // Each handler is called on its own so that one that throws does not stop the
                    // rest; Invoke blocks the worker until a marshalled handler returns.
                    var target = (handler.Target as ISynchronizeInvoke);
                    try
                    {
                        if (target != null && target.InvokeRequired)
                            target.Invoke(handler, new object[] { this, new ExportFinishedEventArgs() });
                        else
                            handler.Invoke(this, new ExportFinishedEventArgs());
                    }
                    catch
                    {
                        // empty
                    }
                }
            }
        }

        protected virtual void OnStepProgressed(int progress)
        {
            if (StepProgressed != null)
            {
                // pack singlecast-eventhandlers
                foreach (EventHandler<ProgressEventArgs> handler in StepProgressed.GetInvocationList())
                {
                    var target = (handler.Target as ISynchronizeInvoke);
                    try
                    {
                        if (target != null && target.InvokeRequired)
                            target.Invoke(handler, new object[] { this, new ProgressEventArgs(progress) });
                        else
                            handler.Invoke(this, new ProgressEventArgs(progress));
                    }
                    catch
                    {
                        // empty
                    }
                }
            }
        }

        protected virtual void OnExceptionWasThrown(Exception ex)
        {
            if (ExceptionWasThrown != null)
            {
                // pack singlecast-eventhandlers
                foreach (EventHandler<ExceptionEventArgs> handler in ExceptionWasThrown.GetInvocationList())
                {
                    var target = (handler.Target as ISynchronizeInvoke);
                    try
                    {
                        if (target != null && target.InvokeRequired)
                            target.Invoke(handler, new object[] { this, new ExceptionEventArgs(ex) });
                        else
                            handler.Invoke(this, new ExceptionEventArgs(ex));
                    }
                    catch
                    {
                        // empty
                    }
                }
            }
        }

        public void Visit(ICurve curve)
		{
			// Resets the previous export's cell total and cancel flag; CopyData then refills
			// fieldsToExport before the worker starts.
			fieldsToExport = 0;
			cancelRequested = false;

            if (curve != null)
            {
                var buffer = CopyData(curve);
                // Visit returns right after queuing, so callers learn of completion only through
                // ExportFinished.
                ThreadPool.QueueUserWorkItem(ExportToCsvFileProc, buffer);
            }
            else
                OnExportFinished();
		}

	}
}
