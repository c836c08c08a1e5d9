/*
 * Sends CAN commands again and again, one queue per cycle time, each queue driven by its own
 * timer. Register puts a command into the queue whose time equals its CycleTime, creating that
 * queue on first use. On each tick a queue sends copies of its commands through Send, which holds
 * this object's lock and the active interface's lock. Afterwards each original command gets its
 * copy back through SetActionThread. A queue's timer runs while the queue holds at least one
 * command.
 */
using CanComm;
using System;
using System.Collections;
using System.Timers;


namespace SysaTix.CANOpenTree
{
	public class SendCyclic: IDisposable
	{
		/// <summary>
		/// Must be set before the first timer tick, since Send reads CANInterface.Active on every
		/// tick.
		/// </summary>
		public ActiveCanInterface CANInterface;

		/// <summary>
		/// One queue per distinct cycle time; the timer interval equals that time in milliseconds,
		/// so a time of 100 fires roughly ten times a second.
		/// </summary>
		private class SendQue : IDisposable
		{
			private SendCyclic sendCyclic;
			private int time;
			public int Time
			{
				get { return time; }
			}
			/// <summary>
			/// Synchronized so that Add and Contains from callers and the timer callback's SyncRoot
			/// lock all take the same lock.
			/// </summary>
			private ArrayList commands = ArrayList.Synchronized(new ArrayList());
			private Timer timer;
			private bool disposed = false;

			public SendQue(SendCyclic sendCyclic, int time)
			{
				this.sendCyclic = sendCyclic;
				this.time = time;

				this.timer = new Timer(time);
				this.timer.Elapsed += new ElapsedEventHandler(TimeElapsed);
			}

			public void Dispose()
			{
				if (disposed) return;
				Dispose(true);
				GC.SuppressFinalize(this);
			}
			/// <summary>
			/// Takes the same monitor that TimeElapsed enters, so a tick already sending finishes
			/// before the timer is disposed and the commands are cleaned.
			/// </summary>
			protected virtual void Dispose(bool disposing)
			{
				if (disposing)
				{
					lock (this)
					{
						this.disposed = true;

						this.timer.Dispose();
						foreach (CANCommand c in this.commands)
						{
							c.Clean();
						}
					}
				}
			}

			public void Add(CANCommand command)
			{
				// Count is checked before adding, so only the first command of an empty queue
				// starts the timer.
				if (this.commands.Count == 0) this.Start();
				this.commands.Add(command);
			}

			public bool Contains(CANCommand command)
			{
				return this.commands.Contains(command);
			}

			public void Remove(CANCommand command)
			{
				lock (this.commands.SyncRoot)
				{
					command.Clean();
					this.commands.Remove(command);
				}
				// The queue stays in SendQues after its last command leaves; only its timer is
				// stopped.
				if (this.commands.Count == 0) this.Stop();
			}

			private void Start()
			{
				this.timer.Enabled = true;
			}
			private void Stop()
			{
				this.timer.Enabled = false;
			}
			private void TimeElapsed(object sender, ElapsedEventArgs e)
			{
				// System.Timers ticks can overlap; a tick that finds the previous one still
				// running is dropped rather than waiting.
				if (!System.Threading.Monitor.TryEnter(this)) return;
				try
				{
					lock (this.commands.SyncRoot)
					{
						int soll = this.commands.Count;
                        CANCommand[] sendCommands = new CANCommand[soll];
						for (int i = 0; i < soll; i++)
							sendCommands[i] = ((CANCommand)this.commands[i]).Copy();
						this.sendCyclic.Send(sendCommands);
						soll = commands.Count;
						for (int i = 0; i < soll; i++)
							((CANCommand)this.commands[i]).SetActionThread(sendCommands[i]);
					}
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
			}
		}

		/// <summary>
		/// Queues are only ever added here, never removed, so each cycle time ever used keeps its
		/// queue until Dispose.
		/// </summary>
		private ArrayList SendQues = new ArrayList();

		private bool disposed = false;

		public SendCyclic()
		{
		}
		~SendCyclic()
		{
			this.Dispose(false);
		}

		public void Dispose()
		{
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}
		private void Dispose(bool disposing)
		{
			if (this.disposed) return;
			this.disposed = true;

			if (disposing)
			{
				foreach (SendQue q in SendQues)
					q.Dispose();
			}
		}


		/// <summary>
		/// Unregistering first keeps a command in at most one queue, and moves it when its
		/// CycleTime has changed.
		/// </summary>
		public void Register(CANCommand command)
		{
			this.UnRegister(command);

			this.GetQue(command.CycleTime).Add(command);
		}
		public bool UnRegister(CANCommand command)
		{
			foreach (SendQue q in SendQues)
				if (q.Contains(command))
				{
					q.Remove(command);
					return true;
				}
			return false;
		}
		/// <summary>
		/// Returns true only when the command ends up registered: a registered command is removed,
		/// an executing one is stopped, and any other command is registered.
		/// </summary>
		public bool Toggle(CANCommand command)
		{
			if (this.UnRegister(command))
				return false;
			else if (command.IsExecuting)
			{
				command.StopSendAction();
				return false;
			}
			else
			{
				this.Register(command);
				return true;
			}
		}
		public bool Find(CANCommand command)
		{
			foreach (SendQue q in SendQues)
				if (q.Contains(command))
					return true;
			return false;
		}

		/// <summary>
		/// Exact match on time: two commands with CycleTime 100 share one queue, while 100 and 101
		/// get separate timers.
		/// </summary>
		private SendQue GetQue(int time)
		{
			SendQue result;
			foreach (SendQue q in SendQues)
				if (q.Time == time)
					return q;
			result = new SendQue(this, time);
			this.SendQues.Add(result);
			return result;
		}

		/// <summary>
		/// After Dispose this returns without sending. Any exception from the interface is dropped,
		/// so the queue keeps ticking.
		/// </summary>
		private void Send(CANCommand[] commands)
		{
			lock (this)
			{
				if (this.disposed)
				{
					return;
				}
				try
				{
					lock (this.CANInterface.Active)
					{
						foreach (CANCommand command in commands)
							command.Send(this.CANInterface.Active, true);
					}
				}
				catch (Exception)
				{
				}
			}
		}
	}
}
