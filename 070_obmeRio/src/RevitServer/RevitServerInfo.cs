using obmeRio.ServerClient;
using ModPlusAPI.Mvvm;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace obmeRio.RevitServer
{
	/// <summary>
	/// A node of the Revit Server tree. This base node is the server's root folder; its folders and models are
	/// <see cref="RevitFolderInfo"/> and <see cref="RevitModelInfo"/>.
	/// </summary>
	public class RevitServerInfo : ObservableObject
	{
		private bool? _isChecked = false;
		private bool _isExpanded;
		private ObservableCollection<RevitServerInfo> _children = new ObservableCollection<RevitServerInfo>();

		/// <summary>
		/// Создание нового экземпляра класса <see cref="RevitServerInfo"/>
		/// </summary>
		/// <param name="revitServerClient">Клиент сервера</param>
		public RevitServerInfo(IRevitServerClient revitServerClient)
		{
			RevitServerClient = revitServerClient;
			ExpandCommand = new RelayCommand(LoadChildren);
		}

		/// <summary>
		/// Клиент сервера
		/// </summary>
		protected IRevitServerClient RevitServerClient { get; }

		/// <summary>
		/// The folder or the model of this node, as the server listed it (null for the root)
		/// </summary>
		public RevitResponse RevitResponse { get; private set; }

		/// <summary>
		/// The contents of the parent folder that listed this node (null for the root)
		/// </summary>
		public RevitContents RevitContents { get; private set; }

		/// <summary>
		/// Имя (у корня - имя сервера)
		/// </summary>
		public virtual string Name => RevitServerClient.ServerName;

		/// <summary>
		/// Путь на сервере, части через '|' (у корня - пустой)
		/// </summary>
		public virtual string Path => string.Empty;

		/// <summary>
		/// Отмечен
		/// </summary>
		public bool? IsChecked
		{
			get => _isChecked;
			set
			{
				if (_isChecked == value)
					return;
				_isChecked = value;
				OnPropertyChanged(nameof(IsChecked));
			}
		}

		/// <summary>
		/// Раскрыт
		/// </summary>
		public bool IsExpanded
		{
			get => _isExpanded;
			set
			{
				if (_isExpanded == value)
					return;
				_isExpanded = value;
				OnPropertyChanged(nameof(IsExpanded));
			}
		}

		/// <summary>
		/// Дочерние элементы (пусты, пока не загружены)
		/// </summary>
		public ObservableCollection<RevitServerInfo> Children
		{
			get => _children;
			private set
			{
				_children = value;
				OnPropertyChanged(nameof(Children));
			}
		}

		/// <summary>
		/// Дочерние элементы загружены с сервера
		/// </summary>
		public bool ChildrenLoaded { get; private set; }

		/// <summary>
		/// Загрузка дочерних элементов с сервера
		/// </summary>
		public ICommand ExpandCommand { get; }

		/// <inheritdoc />
		public override string ToString() => Name;

		/// <summary>
		/// Children of the root: the contents of the server's root folder
		/// </summary>
		protected virtual async Task<ObservableCollection<RevitServerInfo>> GetChildren(
			CancellationToken cancellationToken = default)
		{
			var contents = await RevitServerClient.GetContentsAsync(Path, cancellationToken);
			return GetChildren(contents);
		}

		/// <summary>
		/// Folders first, then models, in the order the server lists them
		/// </summary>
		protected ObservableCollection<RevitServerInfo> GetChildren(RevitContents contents)
		{
			var children = new ObservableCollection<RevitServerInfo>();
			if (contents == null)
				return children;

			foreach (var folder in contents.Folders ?? Enumerable.Empty<RevitFolder>())
			{
				children.Add(new RevitFolderInfo(RevitServerClient) { RevitResponse = folder, RevitContents = contents });
			}

			foreach (var model in contents.Models ?? Enumerable.Empty<RevitModel>())
			{
				children.Add(new RevitModelInfo(RevitServerClient) { RevitResponse = model, RevitContents = contents });
			}

			return children;
		}

		/// <summary>
		/// Waits for the server's answer, so the children stand in place once the command returns. The request runs
		/// on a pool thread, off the window's synchronization context; an error of the request is thrown to the caller.
		/// </summary>
		private void LoadChildren()
		{
			Children = Task.Run(() => GetChildren()).GetAwaiter().GetResult();
			ChildrenLoaded = true;
		}
	}
}
