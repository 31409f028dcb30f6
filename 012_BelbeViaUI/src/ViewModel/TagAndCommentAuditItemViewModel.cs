/*
 * Shows and edits the tag and comment stored for one row and audit type through the session's
 * TagManager. PopulateCommand builds a TagSelection for every tag, marks the stored one selected
 * and loads the comment with SuppressUpdate on, so loading does not write back. Editing Comment
 * restarts a one-second single-shot timer. When it fires, UpdateCommentCommand writes the latest
 * comment with CreateOrUpdateTagRelation, or the timer restarts if the command is busy. Reloads
 * run when RowID changes or TagManager raises TagOverrideUpdated; a request made while a load is
 * running is held in populateRequested and run when that load completes.
 */
using BelbeVia.Data;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Timers;
using System.Windows.Threading;

namespace BelbeVia.UI.ViewModel
{
  public class TagAndCommentAuditItemViewModel : AuditItemViewModelBase
  {
    /// <summary>
    /// The finalizer only runs once nothing references this object. The TagManager.Manager
    /// handler holds it weakly, so it does not keep the object reachable; that handler removes
    /// itself once the object is collected, and the removal below finds none to remove.
    /// </summary>
    ~TagAndCommentAuditItemViewModel()
    {
      TagManager.Manager.TagOverrideUpdated -= new EventHandler(Manager_TagOverrideUpdated);

      // The timer exists only after the first comment edit, so it can be null here.
      if (CommentUpdaterDelayedInvoker != null)
      {
        CommentUpdaterDelayedInvoker.Elapsed -= CommentUpdaterDelayedInvoker_Elapsed;
      }
    }
    /// <summary>
    /// Guards the timer restart and both the timer and completion callbacks. A System.Timers.Timer
    /// without a SynchronizingObject raises Elapsed on a thread-pool thread, so these can run
    /// alongside UI-thread edits.
    /// </summary>
    private object CommentUpdateMutex = new object();

    public TagAndCommentAuditItemViewModel(AuditType auditType)
    {
      AlwaysVisible = true;
      this.AuditType = auditType;
      this.Name = "Tags and Comments";

      // The handler holds the instance weakly, so the long-lived TagManager.Manager does not keep a
      // discarded instance alive; once it is collected the handler removes itself.
      WeakReference<TagAndCommentAuditItemViewModel> item = new WeakReference<TagAndCommentAuditItemViewModel>(this);
      // Declared before the lambda is assigned so the lambda can refer to itself when it
      // unsubscribes.
      EventHandler handler = null;
      handler = (sender, e) =>
      {
        TagAndCommentAuditItemViewModel target;
        if (item.TryGetTarget(out target))
          target.Manager_TagOverrideUpdated(sender, e);
        else
          TagManager.Manager.TagOverrideUpdated -= handler;
      };
      TagManager.Manager.TagOverrideUpdated += handler;
    }

    private void Manager_TagOverrideUpdated(object sender, System.EventArgs e)
    {
      UpdateContent();
    }

    protected override void OnRowIDChanged()
    {
      UpdateContent();
    }

    /// <summary>
    /// Unlike UpdateContent, this does nothing when the command cannot run; no reload is queued.
    /// </summary>
    public void UpdateContentSynchronously()
    {
      if (PopulateCommand.CanExecute(null))
      {
        PopulateCommand.ExecuteSynchronously(null);
      }
    }

    /// <summary>
    /// A single flag, so several requests made during one load lead to just one reload afterwards.
    /// </summary>
    private bool populateRequested;

    public void UpdateContent()
    {
      if (PopulateCommand.CanExecute(null))
      {
        // Cleared before starting, so a request made during this load sets it again and is picked
        // up on completion.
        populateRequested = false;
        PopulateCommand.Execute(null);
      }
      else
      {
        populateRequested = true;
      }
    }

    /// <summary>
    /// Runs after each load. If the command still cannot execute, UpdateContent sets the flag again
    /// and the reload waits for the next completion.
    /// </summary>
    void populateCommand_ExecuteCompleted(object sender, EventArgs e)
    {
      if (populateRequested)
      {
        UpdateContent();
      }
    }

    private ObservableCollection<TagSelection> tagSelections;
    public ObservableCollection<TagSelection> TagSelections
    {
      get
      {
        return tagSelections;
      }
      set
      {
        if (value != tagSelections)
        {
          OnPropertyChanging("TagSelections");
          tagSelections = value;
          OnPropertyChanged("TagSelections");
        }
      }
    }

    private string comment;
    public string Comment
    {
      get
      {
        return comment;
      }
      set
      {
        if (value != comment)
        {
          OnPropertyChanging("Comment");
          comment = value;
          OnPropertyChanged("Comment");
        }
      }
    }

    /// <summary>
    /// The flag is on only while Comment is assigned. OnCommentChanged runs inside that assignment
    /// through OnPropertyChanged and skips the write while the flag is set. If value equals the
    /// current comment, no change event fires and the flag is simply reset.
    /// </summary>
    public virtual void SetComment(string value, bool suppressUpdate)
    {
      SuppressUpdate = suppressUpdate;
      this.Comment = value;
      SuppressUpdate = false;
    }

    public bool SuppressUpdate { get; set; }

    protected virtual void OnCommentChanged()
    {
      if (SuppressUpdate) return;

      if (CommentUpdaterDelayedInvoker == null)
      {
        InitializeCommentUpdaterDelayedInvoker();
      }

      TriggerCommentUpdaterDelayedInvoker();
    }

    /// <summary>
    /// Cleared when a write starts; the completion handler restarts the timer while it is true.
    /// </summary>
    public bool CommentUpdateQueued { get; set; }
    public System.Timers.Timer CommentUpdaterDelayedInvoker { get; set; }

    private void InitializeCommentUpdaterDelayedInvoker()
    {
      if (CommentUpdaterDelayedInvoker != null) return;

      // With 1000 ms and AutoReset off, the timer fires once per Start. Example: edits at 0, 400
      // and 900 ms each restart it, so one write happens at about 1900 ms with the latest text.
      CommentUpdaterDelayedInvoker = new Timer(1000);
      CommentUpdaterDelayedInvoker.Elapsed += new ElapsedEventHandler(CommentUpdaterDelayedInvoker_Elapsed);
      CommentUpdaterDelayedInvoker.AutoReset = false;
    }

    private void TriggerCommentUpdaterDelayedInvoker()
    {
      lock (CommentUpdateMutex)
      {
        // Stop then Start makes the full interval count again from now.
        CommentUpdaterDelayedInvoker.Stop();
        CommentUpdaterDelayedInvoker.Start();
      }
    }

    /// <summary>
    /// Reads the field comment at firing time, so the text written is the newest one, not the one
    /// that started the timer.
    /// </summary>
    void CommentUpdaterDelayedInvoker_Elapsed(object sender, ElapsedEventArgs e)
    {
      lock (CommentUpdateMutex)
      {
        if (UpdateCommentCommand.CanExecute(comment))
        {
          CommentUpdateQueued = false;
          UpdateCommentCommand.Execute(comment);
        }
        else
        {
          // If a write is still running, this retries one interval later. The lock is re-entrant,
          // so taking it again inside TriggerCommentUpdaterDelayedInvoker does not block.
          TriggerCommentUpdaterDelayedInvoker();
        }
      }
    }

    void updateCommentCommand_ExecuteCompleted(object sender, EventArgs e)
    {
      lock (CommentUpdateMutex)
      {
        if (CommentUpdateQueued)
        {
          TriggerCommentUpdaterDelayedInvoker();
        }
      }
    }

    /// <summary>
    /// Writes the comment passed as the parameter and refuses to start while a previous write is
    /// busy.
    /// </summary>
    public class UpdateCommentViewModelCommand : UserViewModelCommand
    {
      public UpdateCommentViewModelCommand(UserViewModel viewModel)
        : base(viewModel)
      {
        this.IsManaged = false;
        this.RunAsynchronously = true;
        this.IsSilent = true;
      }

      public override bool CanExecute(object parameter)
      {
        if (this.IsBusy) return false;
        return base.CanExecute(parameter);
      }

      protected override void ExecuteCommand(object parameter)
      {
        TagAndCommentAuditItemViewModel viewModel = this.ViewModel as TagAndCommentAuditItemViewModel;

        // LoadInProgress is set and reset through Invoke. The reset sits in finally, so it also
        // clears when the Tag Manager check throws.
        Invoke(DispatcherPriority.Normal, new Action(() =>
        {
          viewModel.LoadInProgress = true;
        }));

        try
        {
          if (viewModel.Manager == null || viewModel.Manager.TagManager == null)
          {
            throw new ApplicationException("Unable to update comment without a properly initialized Tag Manager");
          }

          // A parameter that is not a string becomes a null comment here.
          string comment = parameter as string;
          viewModel.Manager.TagManager.CreateOrUpdateTagRelation(viewModel.RowID, viewModel.AuditType, null, comment, null);
        }
        finally
        {
          Invoke(DispatcherPriority.Normal, new Action(() =>
          {
            viewModel.LoadInProgress = false;
          }));
        }
      }

      protected override void ExecuteCommandCompleted()
      {
      }
    }

    public class PopulateViewModelCommand : UserViewModelCommand
    {
      public PopulateViewModelCommand(UserViewModel viewModel)
        : base(viewModel)
      {
        this.IsManaged = false;
        this.RunAsynchronously = true;
        this.IsSilent = true;
      }

      public override bool CanExecute(object parameter)
      {
        // Refuses to start while the background worker is still busy; UpdateContent then queues
        // one reload to run when the current load completes.
        if (this.IsBusy || this.Worker.IsBusy) return false;
        return base.CanExecute(parameter);
      }

      protected override void ExecuteCommand(object parameter)
      {
        IDatabaseInterface database = null;
        int index;
        int tagID;
        string comment;

        TagAndCommentAuditItemViewModel viewModel = this.ViewModel as TagAndCommentAuditItemViewModel;

        // These checks throw before LoadInProgress is set, so they leave it unchanged.
        if (viewModel.Manager == null || viewModel.Manager.CurrentSession == null)
        {
          throw new ApplicationException("Database not available");
        }

        database = viewModel.Manager.CurrentSession.Database;

        if (database == null || !database.IsOpen)
        {
          throw new ApplicationException("Can not update, database not yet opened.");
        }

        Invoke(DispatcherPriority.Normal, new Action(() =>
        {
          viewModel.LoadInProgress = true;
        }));

        try
        {
          // Built as a new collection and handed to TagSelections in one assignment inside Invoke.
          ObservableCollection<TagSelection> tags = new ObservableCollection<TagSelection>();

          foreach (string tag in viewModel.Manager.TagManager.Tags)
          {
            // IndexOf returns the first match, so the index equals the loop position as long as
            // tag names are distinct.
            index = viewModel.Manager.TagManager.Tags.IndexOf(tag);
            tags.Add(new TagSelection(index, viewModel.Manager.TagManager, viewModel.RowID, viewModel.AuditType));
          }

          // Retrieve Current Tag Value and Current Comment Value: RowID is the item's ID, as the
          // tag and comment are written.
          DataRow row = viewModel.Manager.TagManager.GetTagAndComment(viewModel.RowID, viewModel.AuditType);

          // The stored tag is used only if it parses and 0 <= tagID < tags.Count. Example: with 3
          // tags, a stored "1" selects tags[1], while "5", a non-number or no row selects tags[0].
          // An empty tag list makes tags[0] throw.
          if (row != null && int.TryParse(row["Tag"].ToString(), out tagID) && tagID >= 0 && tags.Count > tagID)
          {
            tags[tagID].SetSelected(true, true);
          }
          else
          {
            tags[0].SetSelected(true, true);
          }

          // A missing row, or a non-string value such as DBNull, gives a null comment.
          comment = row == null ? null : row["Comment"] as string;

          Invoke(DispatcherPriority.Normal, new Action(() =>
          {
            viewModel.TagSelections = tags;
            // suppressUpdate is true, so the loaded comment does not start the timer and is not
            // written back.
            viewModel.SetComment(comment != null ? comment : null, true);
          }));
        }
        catch (Exception ex)
        {
          throw ex;
        }
        finally
        {
          Invoke(DispatcherPriority.Normal, new Action(() =>
          {
            viewModel.LoadInProgress = false;
          }));
        }
      }

      protected override void ExecuteCommandCompleted()
      {
      }
    }

    private UpdateCommentViewModelCommand updateCommentCommand;
    public UpdateCommentViewModelCommand UpdateCommentCommand
    {
      get
      {
        // Created on first read, with the completion handler attached once at that point.
        if (updateCommentCommand == null)
        {
          updateCommentCommand = new UpdateCommentViewModelCommand(this);
          updateCommentCommand.ExecuteCompleted += new EventHandler(updateCommentCommand_ExecuteCompleted);
        }
        return updateCommentCommand;
      }
    }

    private PopulateViewModelCommand populateCommand;
    public PopulateViewModelCommand PopulateCommand
    {
      get
      {
        // The completion handler attached here is what runs a reload queued in populateRequested.
        if (populateCommand == null)
        {
          populateCommand = new PopulateViewModelCommand(this);
          populateCommand.ExecuteCompleted += new EventHandler(populateCommand_ExecuteCompleted);
        }
        return populateCommand;
      }
    }
    
    /// <summary>
    /// Raises this object's PropertyChanged event.
    /// </summary>
    /// <param name="property">The property that has a new value.</param>
    protected override void OnPropertyChanged(string property)
    {
      // A Comment change schedules the delayed write before base.OnPropertyChanged raises the
      // event.
      switch (property)
      {
        case "Comment":
          OnCommentChanged();
          break;
      }

      base.OnPropertyChanged(property);
    }
  }
}
