/*
 * View-model behind a server tree. Choosing a ServerName swaps in that server's
 * RevitServerViewModel, which is created on the first choice and reused from ServerViewModels on
 * later ones. After each swap the context subscribes to every node it can reach, so checked nodes
 * are tracked in a set that backs HasCheckedItems. The four commands walk the current Root
 * recursively, and the walks descend only into folder nodes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;

namespace obmeRio.RevitServer
{
	/// <summary>
	/// The context for Revit Server tree
	/// </summary>
	public class RevitServerExplorerContext : ObservableObject
	{
		private readonly string _serverVersion;

		private string _serverName;

		private RevitServerViewModel _serverViewModel;

		/// <summary>
		/// Holds the nodes currently checked in the active tree. It is rebuilt whenever the server
		/// view model is switched.
		/// </summary>
		private readonly HashSet<RevitServerInfo> _checkedNodes = new HashSet<RevitServerInfo>();

		/// <summary>
		/// Created server view models
		/// </summary>
		public readonly List<RevitServerViewModel> ServerViewModels = new List<RevitServerViewModel>();

		/// <inheritdoc />
		public RevitServerExplorerContext(IList<string> serverNames, string serverVersion)
		{
			ServerNames = serverNames ?? throw new ArgumentNullException(nameof(serverNames));
			_serverVersion = serverVersion;
			// The ServerName setter raises PropertyChanged only on a real change, and this handler
			// turns that change into the view-model switch.
			PropertyChanged += OnPropertyChanged;

			ExpandAllCommand = new RelayCommand(ExecuteExpandAll);
			CollapseAllCommand = new RelayCommand(ExecuteCollapseAll);
			CheckAllCommand = new RelayCommand(ExecuteCheckAll);
			UncheckAllCommand = new RelayCommand(ExecuteUncheckAll);
		}

		/// <summary>
		/// List of available server names
		/// </summary>
		public IList<string> ServerNames { get; }

		/// <summary>
		/// The name of the selected server
		/// </summary>
		public string ServerName
		{
			get => _serverName;
			set
			{
				if (_serverName == value) return;
				_serverName = value;
				OnPropertyChanged(nameof(ServerName));
			}
		}

		/// <summary>
		/// The model of the selected server
		/// </summary>
		public RevitServerViewModel ServerViewModel
		{
			get => _serverViewModel;
			private set
			{
				if (Equals(value, _serverViewModel)) return;
				_serverViewModel = value;
				OnPropertyChanged(nameof(ServerViewModel));
			}
		}

		/// <summary>Expand all tree nodes</summary>
		public ICommand ExpandAllCommand { get; }

		/// <summary>Collapse all tree nodes</summary>
		public ICommand CollapseAllCommand { get; }

		/// <summary>Check all tree nodes</summary>
		public ICommand CheckAllCommand { get; }

		/// <summary>Uncheck all tree nodes</summary>
		public ICommand UncheckAllCommand { get; }

		/// <summary>True when at least one node is checked</summary>
		public bool HasCheckedItems => _checkedNodes.Count > 0;

		private void ExecuteExpandAll()
		{
			// With no server chosen yet, each of the four commands does nothing.
			if (ServerViewModel == null) return;
			foreach (var root in ServerViewModel.Root)
			{
				SetExpandedRecursive(root, true);
			}
		}

		private void ExecuteCollapseAll()
		{
			if (ServerViewModel == null) return;
			foreach (var root in ServerViewModel.Root)
			{
				SetExpandedRecursive(root, false);
			}
		}

		private void ExecuteCheckAll()
		{
			if (ServerViewModel == null) return;
			foreach (var root in ServerViewModel.Root)
			{
				SetCheckedRecursive(root, true);
			}
		}

		private void ExecuteUncheckAll()
		{
			if (ServerViewModel == null) return;
			foreach (var root in ServerViewModel.Root)
			{
				SetCheckedRecursive(root, false);
			}
		}

		private static void SetExpandedRecursive(RevitServerInfo node, bool isExpanded)
		{
			if (node == null) return;
			node.IsExpanded = isExpanded;
			if (node is RevitFolderInfo folder)
			{
				// ExpandCommand runs for every folder whatever the value of isExpanded, and only
				// the Children present at that moment are visited.
				node.ExpandCommand?.Execute(null);
				foreach (RevitServerInfo child in folder.Children)
				{
					SetExpandedRecursive(child, isExpanded);
				}
			}
		}

		private static void SetCheckedRecursive(RevitServerInfo node, bool isChecked)
		{
			if (node == null) return;
			node.IsChecked = isChecked;
			if (node is RevitFolderInfo folder)
			{
				foreach (RevitServerInfo child in folder.Children)
				{
					SetCheckedRecursive(child, isChecked);
				}
			}
		}

		private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName != nameof(ServerName))
				return;

			try
			{
				// For example, choosing A, then B, then A again builds two view models and reuses
				// the first one on the third choice.
				var existing = ServerViewModels.SingleOrDefault(vm => vm.ServerName == ServerName);
				if (existing != null)
				{
					ServerViewModel = existing;
				}
				else
				{
					ServerViewModel = new RevitServerViewModel(ServerName, _serverVersion);
					ServerViewModels.Add(ServerViewModel);
				}

				// Runs for reused view models too, rebuilding the checked set from the nodes'
				// current states.
				SubscribeToServerViewModel();
			}
			catch (Exception exception)
			{
				// The innermost exception is shown, so any wrapper exceptions around the real
				// cause are stripped.
				while (exception.InnerException != null)
					exception = exception.InnerException;

				ExceptionBox.Show(exception);
			}
		}

		private void SubscribeToServerViewModel()
		{
			// Cleared before the null check so that no nodes from the previous server remain
			// counted.
			_checkedNodes.Clear();
			if (ServerViewModel == null) return;
			foreach (var root in ServerViewModel.Root)
			{
				SubscribeToNode(root);
			}
		}

		private void SubscribeToNode(RevitServerInfo node)
		{
			if (node == null) return;
			node.PropertyChanged += OnNodePropertyChanged;
			// A node that is already checked when first seen is counted without waiting for a
			// change event.
			if (node.IsChecked == true) _checkedNodes.Add(node);

			if (node is RevitFolderInfo folder)
			{
				foreach (RevitServerInfo child in folder.Children)
				{
					SubscribeToNode(child);
				}
			}
		}

		private void OnNodePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!(sender is RevitServerInfo node)) return;

			if (e.PropertyName == nameof(RevitServerInfo.IsChecked))
			{
				if (node.IsChecked == true) _checkedNodes.Add(node);
				else _checkedNodes.Remove(node);
				// HasCheckedItems is computed from the set, so its change has to be announced by
				// hand after each IsChecked update.
				OnPropertyChanged(nameof(HasCheckedItems));
			}
			else if (e.PropertyName == nameof(RevitServerInfo.Children))
			{
				// When a folder's Children change, the new children and their subtrees are
				// subscribed and their checked state is recorded.
				if (node is RevitFolderInfo folder)
				{
					foreach (RevitServerInfo child in folder.Children)
					{
						SubscribeToNode(child);
					}
				}
			}
		}
	}
}
