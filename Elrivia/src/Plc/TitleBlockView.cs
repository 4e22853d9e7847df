/*
 * Holds the title-block details of one diagram view and tells listeners when they change. Each
 * settable detail stores its own value and raises DetailsChanged, passing the owning view, only
 * when the new value differs from the stored one. The Change methods for project name, revision,
 * id and author store nothing; they raise a request event with the proposed value, so the value
 * changes only if a handler then assigns the matching property. The sheet name lives on the
 * composite block's description, and the constructor's subscription turns any description change
 * into DetailsChanged.
 */
namespace Elrivia.Plc
{
	public class TitleBlockView
	{
		#region Delegates

		public delegate void DetailsChangedEventHandler(BlockDiagramView blockDiagramView);
		public delegate void RequestProjectNameChangeEventHandler(BlockDiagramView blockDiagramView, string name);
		public delegate void RequestRevisionChangeEventHandler(BlockDiagramView blockDiagramView, string revision);
		public delegate void RequestIdChangeEventHandler(BlockDiagramView blockDiagramView, string id);
		public delegate void RequestAuthorChangeEventHandler(BlockDiagramView blockDiagramView, string name);

		#endregion

		/// <summary>
		/// Passed to every event so a handler serving several diagrams can tell which one is
		/// concerned.
		/// </summary>
		private readonly BlockDiagramView blockDiagramView;

		private string projectName = "";
		private string projectRevision = "";
		private string projectId = "";
		private int sheetNumber;
		private int totalSheetCount;
		private string authorName = "";
		private string dateLastSaved = "";

		internal TitleBlockView(BlockDiagramView blockDiagramView)
		{
			this.blockDiagramView = blockDiagramView;
			// Needed because SheetName has no field of its own; without this subscription,
			// renaming the sheet would raise no DetailsChanged.
			blockDiagramView.CompositeBlock.DescriptionChanged += OnDescriptionChanged;
		}

		internal string ProjectName
		{
			get { return projectName; }
			set
			{
				// String comparison here is by content, so assigning the text that is already
				// stored raises no event.
				if (value != projectName)
				{
					projectName = value;
					if (DetailsChanged != null)
						DetailsChanged(blockDiagramView);
				}
			}
		}

		internal string Revision
		{
			get { return projectRevision; }
			set
			{
				if (value != projectRevision)
				{
					projectRevision = value;
					if (DetailsChanged != null)
						DetailsChanged(blockDiagramView);
				}
			}
		}

		internal string Id
		{
			get { return projectId; }
			set
			{
				if (value != projectId)
				{
					projectId = value;
					if (DetailsChanged != null)
						DetailsChanged(blockDiagramView);
				}
			}
		}

		/// <summary>
		/// Read straight from the composite block, so it always matches the block's current
		/// description.
		/// </summary>
		internal string SheetName
		{
			get { return blockDiagramView.CompositeBlock.Description; }
		}

		internal int SheetNumber
		{
			get { return sheetNumber; }
			set
			{
				if (value != sheetNumber)
				{
					sheetNumber = value;
					if (DetailsChanged != null)
						DetailsChanged(blockDiagramView);
				}
			}
		}

		internal int TotalSheetCount
		{
			get { return totalSheetCount; }
			set
			{
				if (value != totalSheetCount)
				{
					totalSheetCount = value;
					if (DetailsChanged != null)
						DetailsChanged(blockDiagramView);
				}
			}
		}

		internal string Author
		{
			get { return authorName; }
			set
			{
				if (value != authorName)
				{
					authorName = value;
					if (DetailsChanged != null)
						DetailsChanged(blockDiagramView);
				}
			}
		}

		internal string DateLastSaved
		{
			get { return dateLastSaved; }
			set
			{
				if (value != dateLastSaved)
				{
					dateLastSaved = value;
					if (DetailsChanged != null)
						DetailsChanged(blockDiagramView);
				}
			}
		}

		public event DetailsChangedEventHandler DetailsChanged;
		public event RequestProjectNameChangeEventHandler RequestProjectNameChange;
		public event RequestRevisionChangeEventHandler RequestRevisionChange;
		public event RequestIdChangeEventHandler RequestIdChange;
		public event RequestAuthorChangeEventHandler RequestAuthorChange;

		/// <summary>
		/// With no subscriber this does nothing, and ProjectName keeps its old value until some
		/// handler assigns it.
		/// </summary>
		internal void ChangeProjectName(string name)
		{
			if (RequestProjectNameChange	 != null)
				RequestProjectNameChange(blockDiagramView, name);
		}

		internal void ChangeRevision(string revision)
		{
			if (RequestRevisionChange != null)
				RequestRevisionChange(blockDiagramView, revision);
		}

		internal void ChangeId(string id)
		{
			if (RequestIdChange != null)
				RequestIdChange(blockDiagramView, id);
		}

		internal void ChangeAuthor(string name)
		{
			if (RequestAuthorChange != null)
				RequestAuthorChange(blockDiagramView, name);
		}

		/// <summary>
		/// Unlike the other Change methods this writes directly; the notification comes back
		/// through OnDescriptionChanged.
		/// </summary>
		internal void ChangeSheetName(string name)
		{
			blockDiagramView.CompositeBlock.Description = name;
		}

		private void OnDescriptionChanged(Block block, string description)
		{
			if (DetailsChanged != null)
				DetailsChanged(blockDiagramView);
		}
	}
}
