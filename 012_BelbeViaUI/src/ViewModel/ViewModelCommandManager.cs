/*
 * Runs managed commands in two lanes: a background lane that feeds a first-in, first-out queue to
 * one BackgroundWorker, one command per run, and a modal lane with its own worker and waiting
 * queue. For each command, ExecuteStart runs in the worker's DoWork, then ExecuteFinish and
 * ExecuteQueuedCommands run in the completed handler, which also starts the next waiting command.
 * A DispatcherTimer regularly makes every registered command recheck whether it can execute.
 * Commands that are not silent are exposed through BackgroundCommand or ModalCommand, and a change
 * to either raises its own event as well as PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Threading;
using log4net;

namespace BelbeVia.UI.ViewModel
{
   /// <summary>
   /// Raises PropertyChanging before and PropertyChanged after each real change of its properties,
   /// so bindings can track the worker, queue and current-command properties.
   /// </summary>
   public class ViewModelCommandManager : INotifyPropertyChanged, INotifyPropertyChanging
   {
      public ViewModelCommandManager()
      {
         RegisteredCommands = new List<IManagedCommand>();
         Queue = new ObservableCollection<QueuedCommand>();
         Timer = new DispatcherTimer();
         // The setting is in milliseconds and TimeSpan counts 100-nanosecond ticks, so it is
         // multiplied by TicksPerMillisecond (10,000); for example, 500 ms gives 5,000,000 ticks,
         // which is half a second.
         Timer.Interval = new TimeSpan(Properties.Settings.Default.CanExecuteWaitInMilliseconds * TimeSpan.TicksPerMillisecond);
         Timer.Tick += Timer_Tick;
         // A DispatcherTimer raises Tick on the dispatcher of the thread that built this manager,
         // so the CanExecute checks run on that thread.
         Timer.Start();
         // Background and modal commands have separate workers, so a modal command can start while
         // a background command is still running.
         Worker = new BackgroundWorker();
         Worker.DoWork += Worker_DoWork;
         Worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
         ModalWorker = new BackgroundWorker();
         ModalWorker.DoWork += ModalWorker_DoWork;
         ModalWorker.RunWorkerCompleted += ModalWorker_RunWorkerCompleted;
      }

      #region the timer
      private DispatcherTimer timer;
      public DispatcherTimer Timer
      {
         get
         {
            return timer;
         }
         set
         {
            if (value != timer)
            {
               OnPropertyChanging("Timer");
               timer = value;
               OnPropertyChanged("Timer");
            }
         }
      }
      private void Timer_Tick(object sender, EventArgs e)
      {
         // Holding registerlock keeps RegisterCommand and UnRegisterCommand from changing the list
         // while it is enumerated, which would otherwise throw.
         lock (registerlock)
         {
            foreach (var command in RegisteredCommands)
            {
               command.ForceCanExecuteCheck();
            }
            // After each command has rechecked itself, WPF is asked to query CanExecute again for
            // the commands bound to controls.
            CommandManager.InvalidateRequerySuggested();
         }
      }
      #endregion
      #region the Worker
      private BackgroundWorker worker;
      public BackgroundWorker Worker
      {
         get
         {
            return worker;
         }
         set
         {
            if (value != worker)
            {
               OnPropertyChanging("Worker");
               worker = value;
               OnPropertyChanged("Worker");
            }
         }
      }
      #endregion
      #region the Registered Commands
      private object registerlock = new object();
      private List<IManagedCommand> registeredCommands;
      public List<IManagedCommand> RegisteredCommands
      {
         get
         {
            return registeredCommands;
         }
         set
         {
            if (value != registeredCommands)
            {
               OnPropertyChanging("RegisteredCommands");
               registeredCommands = value;
               OnPropertyChanged("RegisteredCommands");
            }
         }
      }
      /// <summary>
      /// A command already in the list is ignored, so adding it through this method never creates a
      /// duplicate entry.
      /// </summary>
      public void RegisterCommand(IManagedCommand command)
      {
         lock (registerlock)
         {
            if (!RegisteredCommands.Contains(command))
            {
               RegisteredCommands.Add(command);
            }
         }
      }
      /// <summary>
      /// Removing a command that was never registered does nothing.
      /// </summary>
      public void UnRegisterCommand(IManagedCommand command)
      {
         lock (registerlock)
         {
            if (RegisteredCommands.Contains(command))
            {
               RegisteredCommands.Remove(command);
            }
         }
      }

      #endregion
      #region the backround command
      private IManagedCommand backgroundCommand = null;
      public IManagedCommand BackgroundCommand
      {
         get
         {
            return backgroundCommand;
         }
         set
         {
            if (value != backgroundCommand)
            {
               OnPropertyChanging("BackgroundCommand");
               backgroundCommand = value;
               OnPropertyChanged("BackgroundCommand");
            }
         }
      }
      /// <summary>
      /// Raised from OnPropertyChanged, before PropertyChanged, whenever the BackgroundCommand
      /// setter stores a different command.
      /// </summary>
      public event EventHandler BackgroundCommandChanged;
      protected virtual void OnBackgroundCommandChanged()
      {
         if (BackgroundCommandChanged != null)
         {
            BackgroundCommandChanged(this, EventArgs.Empty);
         }
      }
      #endregion
      #region the History/Queue Of Commands
      private object queuelock = new object();
      private ObservableCollection<QueuedCommand> history = new ObservableCollection<QueuedCommand>();
      public ObservableCollection<QueuedCommand> History
      {
         get
         {
            return history;
         }
         set
         {
            if (value != history)
            {
               OnPropertyChanging("History");
               history = value;
               OnPropertyChanged("History");
            }
         }
      }
      private ObservableCollection<QueuedCommand> queue = new ObservableCollection<QueuedCommand>();
      protected ObservableCollection<QueuedCommand> Queue
      {
         get
         {
            return queue;
         }
         set
         {
            if (value != queue)
            {
               OnPropertyChanging("Queue");
               queue = value;
               OnPropertyChanged("Queue");
            }
         }
      }
      /// <summary>
      /// Sets the command's progress to Queued, wraps it with its parameter and appends it to
      /// Queue. A silent command goes only into Queue: it stays out of History and does not become
      /// BackgroundCommand. ProcessQueue is called after the lock is released, so the new item
      /// starts at once if the worker is idle.
      /// </summary>
      protected virtual void EnqueueCommand(IManagedCommand command, object parameter)
      {
         QueuedCommand queued = null;
         lock (queuelock)
         {
            if (command.ProgressData != null)
            {
               command.ProgressData.State = ProgressState.Queued;
            }
            queued = new QueuedCommand()
            {
               Command = command,
               Parameter = parameter,
               State = ProgressState.Queued
            };
            if (!command.IsSilent)
            {
               History.Add(queued);
               // This is set when the command is queued, not when it starts, so it names the
               // latest non-silent command queued, which may still be waiting behind others.
               BackgroundCommand = command;
            }
            Queue.Add(queued);
         }
         ProcessQueue();
      }
      /// <summary>
      /// Takes the oldest entry, giving first-in, first-out order, and returns null when the queue
      /// is empty.
      /// </summary>
      protected virtual QueuedCommand DequeueCommand()
      {
         QueuedCommand command = null;
         lock (queuelock)
         {
            if (Queue.Count > 0)
            {
               command = Queue[0];
               Queue.RemoveAt(0);
            }
         }
         return command;
      }
      public void ProcessQueue()
      {
         // Only an idle worker is started. When it is busy, the new item waits until the completed
         // handler calls this again. For example, if A and B are queued quickly, A starts the
         // worker, B finds it busy, and A's completion starts B.
         if (!Worker.IsBusy && Queue.Count > 0)
         {
            Worker.RunWorkerAsync();
         }
      }
      /// <summary>
      /// Runs on a thread-pool thread and handles exactly one queued item per worker run. If
      /// CanExecute is false, e.Result stays null, so the completed handler skips ExecuteFinish for
      /// this item and its State remains Running.
      /// </summary>
      protected void Worker_DoWork(object sender, DoWorkEventArgs e)
      {
         QueuedCommand queued = DequeueCommand();
         queued.State = ProgressState.Running;
         if (queued.Command == null)
         {
            log.Warn("Invalid command found in Background processing Queue, and ignored");
            return;
         }
         log.DebugFormat("Running {0} in the background with parameter {1}", queued.Command.GetType(), queued.Parameter);
         if (queued.Command.CanExecute(queued.Parameter))
         {
            queued.Command.ExecuteStart(queued.Parameter);
            e.Result = queued;
         }
      }
      /// <summary>
      /// Completes the item DoWork returned, then sets its State from the command's ProgressData,
      /// or to Completed when there is none. Whatever the outcome, the next waiting item is
      /// started, so one skipped or invalid entry does not stop the queue.
      /// </summary>
      protected void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
      {
         QueuedCommand queued = e.Result as QueuedCommand;
         if (queued != null && queued.Command != null)
         {
            queued.Command.ExecuteFinish();
            queued.Command.ExecuteQueuedCommands();
            log.DebugFormat("Finished running {0} in the background", queued.Command.GetType());
            queued.State = queued.Command.ProgressData != null ? queued.Command.ProgressData.State : ProgressState.Completed;
         }
         if (Queue.Count >= 1)
         {
            ProcessQueue();
         }
      }
      /// <summary>
      /// Removes History entries whose command's ProgressData state is Cancelled, Completed or
      /// Failed. Entries with no ProgressData are always kept. The state checked is the command's,
      /// not QueuedCommand.State.
      /// </summary>
      public virtual void ClearCompletedBackgroundTasks()
      {
         List<QueuedCommand> done;
         lock (queuelock)
         {
            if (History != null && History.Count > 0)
            {
               // Matches are collected first and removed afterwards, because removing items from
               // an ObservableCollection while enumerating it throws.
               done = new List<QueuedCommand>();
               foreach (QueuedCommand command in History)
               {
                  if (command != null && command.Command != null && command.Command.ProgressData != null)
                  {
                     if (command.Command.ProgressData.State == ProgressState.Cancelled || command.Command.ProgressData.State == ProgressState.Completed || command.Command.ProgressData.State == ProgressState.Failed)
                     {
                        done.Add(command);
                     }
                  }
               }
               foreach (QueuedCommand command in done)
               {
                  History.Remove(command);
               }
            }
         }
      }
      #endregion
      #region Run Background
      /// <summary>
      /// One logger is shared by all instances and named after the declaring type.
      /// </summary>
      private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
      /// <summary>
      /// The command must not be null, because its type is logged before it is queued.
      /// </summary>
      public void RunInBackground(IManagedCommand command, object parameter)
      {
         log.DebugFormat("Queueing {0} to be run in the background", command.GetType().ToString());
         EnqueueCommand(command, parameter);
      }
      #endregion
      #region RunModal
      private object modallock = new object();
      /// <summary>
      /// modallock makes the busy check and the worker start one step. While a modal command is
      /// running, the new one is parked in ModalQueue without checking CanExecute. When the worker
      /// is idle, CanExecute is checked now, and a command that cannot execute is dropped, not
      /// queued.
      /// </summary>
      public void RunModal(IManagedCommand command, object parameter)
      {
         lock (modallock)
         {
            if (ModalWorker.IsBusy)
            {
               EnqueueModalCommand(command, parameter);
            }
            else
            {
               if (command.CanExecute(parameter))
               {
                  var queued = new QueuedCommand() { Command = command, Parameter = parameter };
                  ModalWorker.RunWorkerAsync(queued);
               }
            }
         }
      }
      public IManagedCommand ModalCommand
      {
         get
         {
            return modalCommand;
         }
         set
         {
            if (value != modalCommand)
            {
               OnPropertyChanging("ModalCommand");
               modalCommand = value;
               OnPropertyChanged("ModalCommand");
            }
         }
      }
      public event EventHandler ModalCommandChanged;
      protected virtual void OnModalCommandChanged()
      {
         if (ModalCommandChanged != null)
         {
            ModalCommandChanged(this, EventArgs.Empty);
         }
      }
      private IManagedCommand modalCommand = null;
      public BackgroundWorker ModalWorker
      {
         get
         {
            return modalWorker;
         }
         set
         {
            if (value != modalWorker)
            {
               OnPropertyChanging("ModalWorker");
               modalWorker = value;
               OnPropertyChanged("ModalWorker");
            }
         }
      }
      private BackgroundWorker modalWorker = null;
      /// <summary>
      /// The debugger steps over this method. ModalCommand is set here on the worker thread, so its
      /// change events are raised on that thread rather than the UI thread.
      /// </summary>
      [DebuggerStepThrough]
      private void ModalWorker_DoWork(object sender, DoWorkEventArgs e)
      {
         QueuedCommand queued = e.Argument as QueuedCommand;
         log.DebugFormat("Running {0} modally", queued.Command.GetType().ToString());
         if (!queued.Command.IsSilent)
         {
            ModalCommand = queued.Command;
         }
         queued.Command.ExecuteStart(queued.Parameter);
         e.Result = queued;
      }
      /// <summary>
      /// Finishes the modal command that DoWork returned, then starts the next waiting modal
      /// command, if any.
      /// </summary>
      private void ModalWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
      {
         QueuedCommand queued = e.Result as QueuedCommand;
         // Every completed command is finished here and has ModalCommand cleared.
         if (queued != null && queued.Command != null)
         {
            queued.Command.ExecuteFinish();
            ModalCommand = null;
            log.DebugFormat("Finished running {0} modally", queued.Command.GetType());
            // throw the exception when we are able to, after closing the modal progress screen
            if (queued.Command.ProgressData != null && queued.Command.ProgressData.Exception != null)
            {
               throw new ApplicationException(queued.Command.ProgressData.Exception.Message, queued.Command.ProgressData.Exception);
            }
            //if cancelled, don't run a queue of commands
            if (queued.Command.ProgressData == null || queued.Command.ProgressData.State != ProgressState.Cancelled)
            {
               queued.Command.ExecuteQueuedCommands();
            }
         }
         // Waiting modal commands whose CanExecute is now false are discarded. For example, with
         // [X, Y] waiting where only Y can execute, X is dropped and Y is run. RunModal then
         // checks CanExecute again before starting it.
         QueuedCommand modal = DequeueModalCommand();
         while (modal != null && !modal.Command.CanExecute(modal.Parameter))
         {
            modal = DequeueModalCommand();
         }
         if (modal != null)
         {
            RunModal(modal.Command, modal.Parameter);
         }
      }
      #endregion
      #region the Modal Queue Of Commands
      private object modalqueuelock = false;
      private ObservableCollection<QueuedCommand> modalQueue = new ObservableCollection<QueuedCommand>();
      protected ObservableCollection<QueuedCommand> ModalQueue
      {
         get
         {
            return modalQueue;
         }
         set
         {
            if (value != modalQueue)
            {
               OnPropertyChanging("ModalQueue");
               modalQueue = value;
               OnPropertyChanged("ModalQueue");
            }
         }
      }
      /// <summary>
      /// Unlike EnqueueCommand, this does not add to History or start anything. The entry waits
      /// until the modal completed handler takes it. It uses queuelock, the same lock as the
      /// background queue.
      /// </summary>
      protected virtual void EnqueueModalCommand(IManagedCommand command, object parameter)
      {
         QueuedCommand queued = null;
         lock (queuelock)
         {
            if (command.ProgressData != null)
            {
               command.ProgressData.State = ProgressState.Queued;
            }
            queued = new QueuedCommand()
            {
               Command = command,
               Parameter = parameter,
               State = ProgressState.Queued
            };
            ModalQueue.Add(queued);
         }
      }
      /// <summary>
      /// Takes the oldest modal entry, giving first-in, first-out order, and returns null when none
      /// is waiting.
      /// </summary>
      protected virtual QueuedCommand DequeueModalCommand()
      {
         QueuedCommand command = null;
         lock (queuelock)
         {
            if (ModalQueue.Count > 0)
            {
               command = ModalQueue[0];
               ModalQueue.RemoveAt(0);
            }
         }
         return command;
      }
      #endregion
      #region INotifyPropertyChanged Implementation
      public event PropertyChangingEventHandler PropertyChanging;
      protected virtual void OnPropertyChanging(string property)
      {
         // The handler is copied to a local first, so an unsubscribe between the null check and
         // the call cannot leave a null delegate to invoke.
         var changingEvent = PropertyChanging;
         if (changingEvent != null)
         {
            changingEvent(this, new PropertyChangingEventArgs(property));
         }
      }
      public event PropertyChangedEventHandler PropertyChanged;
      /// <summary>
      /// The dedicated ModalCommandChanged and BackgroundCommandChanged events fire before the
      /// general PropertyChanged for the same change. Other property names raise only
      /// PropertyChanged.
      /// </summary>
      protected virtual void OnPropertyChanged(string property)
      {
         switch (property)
         {
            case "ModalCommand": OnModalCommandChanged(); break;
            case "BackgroundCommand": OnBackgroundCommandChanged(); break;
            default: break;
         }
         var changedEvent = PropertyChanged;
         if (changedEvent != null)
         {
            changedEvent(this, new PropertyChangedEventArgs(property));
         }
      }
      #endregion
   }
}
