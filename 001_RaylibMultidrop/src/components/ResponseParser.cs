/*
 * Feeds each response record from an enumerator through a chain-of-responsibility pipeline and
 * republishes the pipeline's result to subscribers. The constructor registers the parser as the
 * pipeline's result receiver, reads whatever data is already available, and starts a dispatcher
 * timer that reads again on every tick. One pipeline data object is reused, so only its Response
 * changes between runs. Dispose stops the timer, which ends the polling.
 */
namespace Raylib.Multidrop.components {
	using System;
	using System.Collections.Generic;
	using Raylib.Multidrop.model;
	using Raylib.Multidrop.engine.ResponsePipeline;
	using Raylib.Multidrop.components.protocol;
	using Raylib.Multidrop.engine;
	using System.Windows.Threading;
	using Raylib.Multidrop.components.collections;

	internal class ResponseParser : IResultReceiver<ResponsePipelineData>, IDisposable, IResponseParser {

		IEnumerator<ResponseData> data;
		protected DispatcherTimer dispatcherTimer;
		ChainOfResponsibility<ResponsePipelineData> pipeline;

		ResponsePipelineData pipelineData;
		public double LastestDataPoint { get;  set; }

		event ResponseDataEventHandler dataUpdated;
		/// <summary>
		/// Add and remove swap the delegate in a compare-exchange loop; if another thread changed
		/// the field in between, the loop retries with the newer value, so no subscription is lost.
		/// </summary>
		public event ResponseDataEventHandler DataUpdated {
			add {
				ResponseDataEventHandler current = this.dataUpdated;
				ResponseDataEventHandler expected;
				do {
					expected = current;
					ResponseDataEventHandler updated = (ResponseDataEventHandler)System.Delegate.Combine(expected, value);
					current = System.Threading.Interlocked.CompareExchange(ref this.dataUpdated, updated, expected);
				} while ((object)current != (object)expected);
			}
			remove {
				ResponseDataEventHandler current = this.dataUpdated;
				ResponseDataEventHandler expected;
				do {
					expected = current;
					ResponseDataEventHandler updated = (ResponseDataEventHandler)System.Delegate.Remove(expected, value);
					current = System.Threading.Interlocked.CompareExchange(ref this.dataUpdated, updated, expected);
				} while ((object)current != (object)expected);
			}
		}

		public ResponseParser() { }

		public ResponseParser(IEnumerator<ResponseData> data, string rawCommand, ChainOfResponsibility<ResponsePipelineData> pipeline)
			: this(data, rawCommand, pipeline, new AsciiProtocol()) {
			 }

		public ResponseParser(IEnumerator<ResponseData> data, string rawCommand, ChainOfResponsibility<ResponsePipelineData> pipeline, AsciiProtocol proto) {
			ResponsePipelineFactory.AddResultReceiver(pipeline, this);
			dispatcherTimer = new DispatcherTimer();
			dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
			// TimeSpan(long) counts 100-nanosecond ticks, so 5*1000 is 0.5 ms; read back through
			// ViewUpdateInterval, this truncates to 0.
			dispatcherTimer.Interval = new TimeSpan(5*1000);
			this.data = data;
			this.pipeline = pipeline;
			this.pipelineData = new ResponsePipelineData() { TemperatureUnit = data.GetUnitForCollection(), Protocol=proto, RawCommand=rawCommand };
			if( proto == null) {
				this.pipelineData.Protocol = new AsciiProtocol();
			}
			// Reading once before the timer starts handles data that is already queued without
			// waiting for the first tick.
			readAvailableData();
			startDispatcherTimer(dispatcherTimer);
		}

		protected void startDispatcherTimer(DispatcherTimer timer) {
			timer.Start();
		}

		public int ViewUpdateInterval {  get { return (int)dispatcherTimer.Interval.TotalMilliseconds; } set { dispatcherTimer.Interval = TimeSpan.FromMilliseconds(value);  } }
		void dispatcherTimer_Tick(object sender, EventArgs e) {
			readAvailableData();
		}

		/// <summary>
		/// Drains everything the enumerator yields now; a handler that keeps the shared data object
		/// sees later responses overwrite its Response.
		/// </summary>
		protected virtual void readAvailableData() {
			while (data.MoveNext()) {
				// Assign the pipeline a new response, while keeping the label the same
				pipelineData.Response=data.Current;
				pipeline.HandleRequest(pipelineData);
			}
		}

		/// <summary>
		/// Lets a parser be used as a condition: true for a non-null reference.
		/// </summary>
		public static implicit operator bool(ResponseParser o) {
			return !(o == null);
		}

		#region receiver implementation
		public void Receive(ResponsePipelineData pipelineData) {
			this.LastestDataPoint = pipelineData.DResult;
			//signal the data handlers
			if (dataUpdated != null) {
				dataUpdated(this, new ResponseDataEventArgs(pipelineData));
			}
		}
		#endregion

		public void Dispose() {
			this.pipeline = null;
			if(dispatcherTimer != null) {
				dispatcherTimer.Stop();
			}
		}
	}
}
