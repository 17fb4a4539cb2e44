/*
 * Base view for a group of preset-editing atoms bound to a Component (RootComponent) whose current
 * preset may reference lists of child presets. SetPreset binds a preset and, when recursive,
 * resizes each child stack panel so that the panel holds one child NovaWork per referenced preset,
 * reusing collapsed children. The add and remove buttons in child headers, combo selection changes
 * and ChildChangedEvent all edit the parent's CurrentPreset.References by the child's position in
 * its panel. They therefore rely on visible children coming first, in reference order, with
 * collapsed ones at the end. IsAppChanging suppresses combo handling while code changes the
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Effects;
using WAFramework;


namespace NovaUserInterface
{
    public class NovaWork : Atom
    {
		#region Delegati

		/// <summary>
		/// The sender is the child NovaWork whose selected preset changed; the parent handles it in
		/// ChildChangedEventHandler.
		/// </summary>
		public delegate void ChildChangedHandler(object sender);

		#endregion

		#region Eventi

		/// <summary>
		/// Raised by OnChildChanged; CreateGroup subscribes the parent to each child it builds.
		/// </summary>
		public event ChildChangedHandler ChildChangedEvent;

		#endregion

		#region DPs

		/// <summary>
		/// Child paths are built as parent path + "/" + reference key, so a parent "A" with key "B"
		/// gives a child path of "A/B".
		/// </summary>
		public static DependencyProperty SemanticPathProperty =
			DependencyProperty.Register("SemanticPath", typeof(string), typeof(NovaWork), new PropertyMetadata(""));

		#endregion
		#region Attributi
		
		/// <summary>
		/// Stack panel holding this group's own atoms; ApplyRestrictions falls back to it when
		/// given null, and ApplyComponent, FocusName and GroupHeader_Expand also use it.
		/// </summary>
		protected string _localPanelName;

		/// <summary>
		/// Maps a reference name in Preset.References to the child group type, its panel name and
		/// its header title. It is empty after construction, so SetPreset skips every reference
		/// until entries are added.
		/// </summary>
		protected Dictionary<string, SubGroupData> _childrenData;

		#endregion

		#region Costruttori

		
		/// <summary>
		/// Groups start as root level; CreateGroup marks the children it builds as non-root, which
		/// enables PostModifyValue for them.
		/// </summary>
		public NovaWork()
        {
			IsAppChanging = false;
			_childrenData = new Dictionary<string, SubGroupData>();
			_localPanelName = "LocalPanel";
			RootLevelGroup = true;
		}
		
		#endregion
		#region Metodi

		/// <summary>
		/// Empty hook; CreateGroup calls it with true before ApplyComponent.
		/// </summary>
		public virtual void InitComponents(bool enableManagement)
		{
		}

		/// <summary>
		/// Mostra il tool per l'amministrazione dei preset.
		/// </summary>
		public virtual void ShowAdminTools()
		{
			// FindName returns null when no element has this name, in which case nothing is shown.
			Atom adminAtom = FindName("AdminToolsAtom") as Atom;
			if (adminAtom != null)
				adminAtom.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Mostra il tool per l'amministrazione dei preset di default.
		/// </summary>
		public virtual void ShowAdminDefault()
		{
			Atom adminDefaultAtom = FindName("AdminDefaultAtom") as Atom;
			if (adminDefaultAtom != null)
				adminDefaultAtom.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Nasconde il tool per l'amministrazione dei preset di default.
		/// </summary>
		public virtual void HideAdminDefault()
		{
			Atom adminDefaultAtom = FindName("AdminDefaultAtom") as Atom;
			if (adminDefaultAtom != null)
				adminDefaultAtom.Visibility = Visibility.Collapsed;
		}


		public virtual void DelayedLink()
		{ 
			
		}

		/// <summary>
		/// Applica le restrizioni nella Nova Session sulla view
		/// </summary>
		/// <param name="groupName">il nome dello stack panel che contiene gli atomi</param>
		public virtual void ApplyRestrictions(string groupName)
		{
			// A null groupName means the local panel; if no panel is found, the whole method does
			// nothing.
			StackPanel panel = FindName(groupName == null ? _localPanelName : groupName) as StackPanel;
			if (panel != null)
			{
				// The node for the full SemanticPath drives the flags of this group, its header,
				// its separator and each matching child atom.
				CTLUtil.ContentType contentType = NovaUtil.Instance.GetSemanticNode(SemanticPath);
				Behavior.IsVisible = !contentType.Hidden;
				Behavior.IsAvailable = !contentType.Disabled;

				this.Show(!contentType.Hidden);
				panel.IsEnabled = !contentType.Disabled;



				GroupHeader header = FindName("GroupHeader") as GroupHeader;
				if (header != null)
				{
					header.Visibility = contentType.Hidden ? Visibility.Collapsed : Visibility.Visible;
					header.IsEnabled = !contentType.Disabled;

				}

				SeparatorAtom separator = FindName("SeparatorAtom") as SeparatorAtom;
				if (separator != null)
				{
					separator.Visibility = contentType.Hidden ? Visibility.Collapsed : Visibility.Visible;
					separator.IsEnabled = !contentType.Disabled;
				}

				// Atoms are matched by Name against the node's ContentNode entries; atoms with no
				// matching entry are left unchanged.
				foreach (UIElement element in panel.Children)
				{
					if (((element as FrameworkElement) as WAFramework.Atom) is WAFramework.Atom)
					{
						WAFramework.Atom atom = (element as WAFramework.Atom);
						foreach (CTLUtil.ContentType innerItem in contentType.ContentNode)
						{
							if (innerItem.Name == ((FrameworkElement)atom).Name)
							{
								// A hidden or disabled group overrides the child's own flags.
								// Example: with Disabled=true on the group and Disabled=false on
								// the entry, the atom is still disabled.
								if (contentType.Hidden)
								{
									atom.Behavior.IsVisible = false;
									atom.Show(false);
								}
								else
								{
									atom.Behavior.IsVisible = !innerItem.Hidden;
									atom.Show(!innerItem.Hidden);
								}
								if (contentType.Disabled)
								{
									atom.Behavior.IsAvailable = false;
									atom.Enable(false);
								}
								else
								{
									atom.Behavior.IsAvailable = !innerItem.Disabled;
									atom.Enable(!innerItem.Disabled);
								}
								// Each matched atom is collapsed after its flags are set; break
								// stops at the first entry with the same name, so later duplicates
								// are ignored.
								atom.Behavior.IsCollapsable = innerItem.Collapsible;

								atom.Collapse(true);
								break;
							}
						}
					}
					else if ((element as FrameworkElement) is System.Windows.Controls.StackPanel)
					{
						System.Windows.Controls.StackPanel innerPanel = (element as System.Windows.Controls.StackPanel);

						// Hidden takes precedence over Disabled, and in either case nested groups
						// are not visited; otherwise each nested NovaWork applies its own
						// restrictions from its own SemanticPath.
						if (contentType.Hidden)
							innerPanel.Visibility = Visibility.Collapsed;
						else if (contentType.Disabled)
							innerPanel.IsEnabled = false;
						else
						{
							foreach (UIElement innerElement in innerPanel.Children)
							{
								if (((innerElement as FrameworkElement) as NovaWork) is NovaWork)
								{
									(innerElement as NovaWork).ApplyRestrictions(null);
								}
							}
						}
					}

				}
			}
		}
		#region Child
		
		/// <summary>
		/// GroupType must be a NovaWork subtype with a public parameterless constructor.
		/// SemanticPath is set before ApplyRestrictions because the restrictions are read from that
		/// path.
		/// </summary>
		protected virtual NovaWork CreateGroup(string semantic, SubGroupData groupData)
		{
			NovaWork group = Activator.CreateInstance(groupData.GroupType) as NovaWork;

			group.SemanticPath = SemanticPath + "/" + semantic;

			group.ApplyRestrictions(null);

			// The child shares the parent's pre-modify handler.
			group.PreModifyHandler = PreModifyHandler;

			group.RootLevelGroup = false;

			// ApplyComponent sets the DataContext of each local-panel child to whatever
			// RootComponent holds at that point, so it runs after InitComponents.
			group.InitComponents(true); 
			group.ApplyComponent();

			// Passes this parent's handlers down, so the child's combo and header buttons act on
			// this parent's panel and references.
			group.ChildChangedEvent += ChildChangedEventHandler;
			group.SetEventHandlers(PresetSelectionChanged, AddButton_Click, RemoveButton_Click);

			// The title is set only when the child has an element named GroupHeader.
			GroupHeader header = group.FindName("GroupHeader") as GroupHeader;

			if (header != null)
				header.GroupTitle = groupData.GroupName;
			return group;
		}

		#endregion

		#region Setter&Getter

		/// <summary>
		/// Imposta il preset corrente nel Component Root del modello, per tutti gli atomi
		/// </summary>
		/// <param name="preset">Il preset da applicare</param>
		/// <param name="recursive">Se true, applica anche i preset referenziati ai gruppi figli</param>
		public virtual void SetPreset(Preset preset, bool recursive)
		{
			//Binding tra Node e View per tutti gli atomi
			IsAppChanging = true;
			// Presets is reduced to this single preset, so the combo lists one entry until
			// ComboBox_Expanded refreshes it.
			RootComponent.CurrentPreset = preset;
			//svuota la lista dei preset
			RootComponent.Presets.Clear();
			//aggiunge il preset corrente
			RootComponent.Presets.Add(preset);

			//applica la lingua su nomi e descrizioni dei profili predefiniti
			if(!App.VendorMode && preset.Creator == PresetCreator.BR && !preset.IsRoot)
			{
				// For these presets, the name and the description are treated as resource keys and
				// replaced in place when a matching resource exists.
				if (App._resources.Contains(preset.Metadata.Name))
				{
					preset.Metadata.Name = App._resources[preset.Metadata.Name] as string;
				}
				if (App._resources.Contains(preset.Metadata.Description))
				{
					preset.Metadata.Description = App._resources[preset.Metadata.Description] as string;
				}
			}
			
			// Sets SelectedPreset with storing off, while IsAppChanging keeps
			// PresetSelectionChanged from reacting.
			SelectCurrentPreset();

			if (recursive)
			{
				//itero su tutte le reference presenti nel preset
				foreach (string groupName in preset.References.Keys)
				{
					// References with no entry in _childrenData are skipped.
					if (_childrenData.ContainsKey(groupName))
					{
						SubGroupData groupData = _childrenData[groupName];
						StackPanel panel = FindName(groupData.StackPanelName) as StackPanel;



						// n counts every child, visible or collapsed. Example: n=3, z=1 collapses
						// children 2 and 1 and keeps them for reuse; n=1, z=3 creates two new
						// groups.
						int n = panel.Children.Count;
						int z = preset.References[groupName].Count;

						//modifica il numero di nova work per adeguarlo con il numero di preset nella reference
						if (n < z)
						{
							while (panel.Children.Count < z)
							{
								panel.Children.Add(CreateGroup(groupName, _childrenData[groupName]));
							}
						}
						else if (n > z)
						{
							for (int i = n - 1; i >= z; i--)
							{
								(panel.Children[i] as NovaWork).Visibility = Visibility.Collapsed;
							}
						}

						// The first z children are shown and bound by position to the references
						// in order, each one recursively.
						for (int i = 0; i < z; i++)
						{
							NovaWork sub = panel.Children[i] as NovaWork;

							sub.Visibility = Visibility.Visible;
							//Chiamata Ricorsiva sulle Nova Work utilizzate in quella di livello superiore
							sub.SetPreset(preset.References[groupName][i], recursive);
						}
						// Recomputes the remove buttons now that the number of visible children
						// matches z.
						UpdateRemoveButtons(panel);
					}
				}
			}
			IsAppChanging = false;
        }

		/// <summary>
		/// Not called here; CreateGroup only passes it on to each child.
		/// </summary>
		public WAFramework.Component.PreModifyEventHandler PreModifyHandler { get; set; }

		public void FocusName()
		{
			// Puts focus on the atom named PresetMetadataAtom, if the local panel has one.
			StackPanel localPanel = FindName(_localPanelName) as StackPanel;

			if (localPanel != null)
			{
				foreach (UIElement element in localPanel.Children)
				{
					if ((element as FrameworkElement).Name == "PresetMetadataAtom")
					{
						Atom atom = element as Atom;
						atom.FocusDefault();
						break;
					}
				}
			}
		}

		/// <summary>
		/// Applicazione dei binding effettivi tra component root e view
		/// </summary>
		public virtual void ApplyComponent()
		{
			// Binds every child of the local panel to RootComponent through its DataContext.
			StackPanel localPanel = FindName(_localPanelName) as StackPanel;

			if (localPanel != null) 
			{
				foreach (UIElement element in localPanel.Children)
				{
					((element as FrameworkElement).DataContext) = RootComponent;
				}
			}
		}

		/// <summary>
		/// Empty hook; CreateGroup passes the parent's selection, add and remove handlers to it.
		/// </summary>
		public virtual void SetEventHandlers(RoutedEventHandler select, RoutedEventHandler add, RoutedEventHandler remove)
		{ 
			
		}



		public Component RootComponent { get; set; }

		public void RefreshComboLists()
		{
			NovaUtil.RefreshComboBoxContent(RootComponent);
		}

		public void SelectCurrentPreset()
		{
			// Turning StoreEnabled off around the assignment keeps this programmatic selection
			// from being stored.
			RootComponent.StoreEnabled = false;
			RootComponent.SelectedPreset = Util.SelectPresetInList(RootComponent.Presets, RootComponent.CurrentPreset);
			RootComponent.StoreEnabled = true;
		}

		/// <summary>
		/// Se true, indica il gruppo di livello superiore
		/// </summary>
		public bool RootLevelGroup { get; set; }

		/// <summary>
		/// Semantic path del Nova Work rispetto a NovaConfigurationUtils
		/// </summary>
		public string SemanticPath
		{
			get { return GetValue(SemanticPathProperty) as string; }
			set { SetValue(SemanticPathProperty, value); }
		}

		/// <summary>
		/// Indica se il preset corrente sta venendo cambiato dalla applicazione (le combo non ritornano i cambi)
		/// </summary>
		public bool IsAppChanging { get; set; }
		#endregion




		#region Eventhandler per i combo dei preset
		/// <summary>
		/// Refreshes the list first, then reselects the current preset, since the refresh may
		/// replace the combo's items.
		/// </summary>
		protected void ComboBox_Expanded(object sender, RoutedEventArgs args)
		{
			RefreshComboLists();
			SelectCurrentPreset();
		}


		private bool CheckViewAvailability(string semanticPath, bool isNew)
		{
			// Only the last path segment is used. Example: "A/B/C" gives "C", and a path with no
			// '/' gives LastIndexOf -1 + 1 = 0, so the whole string is used.
			string semantic = semanticPath.Substring(semanticPath.LastIndexOf('/') + 1);
			CTLUtil.ContentType semanticNode = NovaUtil.Instance.GetSemanticNode(semantic);
			if (semanticNode.Hidden)
			{
				if (isNew)
				{
					// Shows the message for a new preset or for managing presets, depending on
					// isNew.
					MessageBox.Show(App._resources["SelectionNewClick"].ToString(), App._resources["MainWindowTitle"].ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
				}
				else
				{
					MessageBox.Show(App._resources["SelectionManageClick"].ToString(), App._resources["MainWindowTitle"].ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
				}
				return false;
			}
			return true;
		}

		protected void PresetNew_Click(object sender, RoutedEventArgs args)
		{
			// The nearest NovaWork ancestor of the clicked element may be a child group rather
			// than this one, and it is that group's component that is managed.
			NovaWork group = Util.TryFindParentByBase(sender as DependencyObject, typeof(NovaWork)) as NovaWork;

			if (group != null && CheckViewAvailability(group.SemanticPath, true))
			{
				NovaStateMachine.Instance.Manage(group.RootComponent.GUID, group.RootComponent.SelectedPreset, true, group.SemanticPath);
			}

			// Marked handled in every case so that enclosing NovaWorks do not handle the same
			// click again.
			args.Handled = true;
		}

		protected void PresetManage_Click(object sender, RoutedEventArgs args)
		{
			NovaWork group = Util.TryFindParentByBase(sender as DependencyObject, typeof(NovaWork)) as NovaWork;
			if (group != null && CheckViewAvailability(group.SemanticPath, false))
			{
				NovaStateMachine.Instance.Manage(group.RootComponent.GUID, group.RootComponent.SelectedPreset, false, group.SemanticPath);
			}

			args.Handled = true;
		}
		#endregion

		#region Eventhandler per espandere/comprimere il pannello Preset

		/// <summary>
		/// Expands or collapses every atom in the local panel to match the header state.
		/// </summary>
		protected void GroupHeader_Expand(object sender, ExpandClickEventArgs e)
		{
			StackPanel panel = FindName(_localPanelName) as StackPanel;

			foreach (UIElement element in panel.Children)
			{
				if ((element as FrameworkElement) as Atom is Atom)
				{
					(element as Atom).Collapse(!e.IsExpanded);
				}
			}

			e.Handled = true;
		}

		/// <summary>
		/// Gestisce le atom del preset generale decidendo se espanderle/comprimerle
		/// nota: differisce dalla versione di sopra (GroupHeader_Expand) per 
		/// il FindName che cerca l'elemento ProfileLocalPanel
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void GeneralHeader_Expand(object sender, ExpandClickEventArgs e)
		{
			StackPanel panel = FindName("ProfileLocalPanel") as StackPanel;

			foreach (UIElement element in panel.Children)
			{
				if ((element as FrameworkElement) as Atom is Atom)
				{
					// AdminDefaultAtom is toggled only in admin or vendor mode; otherwise it keeps
					// its current state.
					if (
							!(element as Atom).Name.Equals("AdminDefaultAtom") ||
							((element as Atom).Name.Equals("AdminDefaultAtom") && (NovaUtil.Instance.AdminMode || App.VendorMode))
						)
					{
						(element as Atom).Collapse(!e.IsExpanded);
					}
				}
			}

			e.Handled = true;
		}


		#endregion
		#endregion

		#region Child Management
		
		/// <summary>
		/// viene chiamato da tutti gli atom senza gruppi padri (livello 2)
		/// per fare modifiche di un preset.
		/// questo metodo controlla quel preset sia temporary. 
		/// se il preset non lo è allora istanza un nuovo preset identico
		/// a quello corrente e aggiunge una referenza nel preset genitore
		/// </summary>
		protected void PostModifyValue()
		{
			// Only child groups act. The first edit of a stored preset replaces it with a
			// temporary copy. Later edits, when the current preset is already temporary, change
			// nothing here.
			if (!RootLevelGroup)
			{
				IsAppChanging = true;
				Preset tempOld = RootComponent.CurrentPreset;

				if (!tempOld.IsTemporary)
				{
					// The preset's concrete type must have a constructor that takes a Preset.
					Preset temp = Activator.CreateInstance(RootComponent.CurrentPreset.GetType(), RootComponent.CurrentPreset) as Preset;

					temp.Id = Guid.NewGuid();
					temp.Metadata.Name = App._resources["CustomPresetName"] as string;
					temp.Creator = PresetCreator.UserCustomized;

					if (App._resources.Contains("*CUSTOM-DESCRIPTION"))
						temp.Metadata.Description = App._resources["*CUSTOM-DESCRIPTION"] as string;

					temp.IsDefault = false;
					temp.IsTemporary = true;

					temp.CopyReferences(tempOld.References);

					RootComponent.Presets.Add(temp);
					RootComponent.CurrentPreset = temp;

					RootComponent.StoreEnabled = false;
					RootComponent.SelectedPreset = Util.SelectPresetInList(RootComponent.Presets, temp);
					RootComponent.StoreEnabled = true;

					// Finds the list entry with the old Id, which may be a different object from
					// the old CurrentPreset.
					Preset permanent = NovaUtil.Instance.GetPreset(tempOld.Id);
					foreach (Preset item in RootComponent.Presets)
					{
						if (item.Id == tempOld.Id)
						{
							tempOld = item;
							break;
						}
					}
					// Swaps that entry for the stored version at the same index, so list order is
					// kept and the edited original is dropped.
					RootComponent.Presets.Insert(RootComponent.Presets.IndexOf(tempOld), permanent);
					RootComponent.Presets.Remove(tempOld);

					// Lets the parent write the temporary preset into its reference slot.
					OnChildChanged();
				}
				IsAppChanging = false;
			}
        }

		/// <summary>
		/// Returns the first entry whose type matches, or an empty key with a null value. Callers
		/// here read Value without checking, so the group type must be present in _childrenData.
		/// </summary>
		protected KeyValuePair<string, SubGroupData> GetGroupData(Type groupType)
		{
			foreach (KeyValuePair<string, SubGroupData> item in _childrenData)
			{
				if (item.Value.GroupType == groupType)
					return item;
			}

			return new KeyValuePair<string, SubGroupData>("", null);
		}

		protected KeyValuePair<string, SubGroupData> GetGroupData(string stackPanelName)
		{
			foreach (KeyValuePair<string, SubGroupData> item in _childrenData)
			{
				if (item.Value.StackPanelName == stackPanelName)
					return item;
			}

			return new KeyValuePair<string, SubGroupData>("", null);
		}
		#endregion

		#region Eventhandler per modifica preset

		public void AddButton_Click(object sender, RoutedEventArgs e)
		{
			// curr is the child group whose header was clicked.
			NovaWork curr = Util.TryFindParentByBase(sender as DependencyObject, typeof(NovaWork)) as NovaWork;
			KeyValuePair<string, SubGroupData> groupData = GetGroupData(curr.GetType());

			StackPanel panel = FindName(groupData.Value.StackPanelName) as StackPanel;
			
			string groupName = groupData.Key;

			NovaWork hidden = null;

			Preset contextualPreset = NovaUtil.GetDefaultContextualPreset(curr.SemanticPath);

			foreach (UIElement element in panel.Children)
			{
				// Reuses the first collapsed child before creating a new one.
				if (element.Visibility == Visibility.Collapsed)
				{
					hidden = element as NovaWork;
					break;
				}
			}


			if (hidden != null)
			{
				hidden.Visibility = Visibility.Visible;

				// The index is taken after removal. Example: with [A,B,H] where H is collapsed, a
				// click on A gives [A,B], index 0, then [A,H,B], and the contextual preset is
				// inserted at reference index 1.
				panel.Children.Remove(hidden);
				int index = panel.Children.IndexOf(curr);
				panel.Children.Insert(index + 1, hidden);
				RootComponent.CurrentPreset.References[groupName].Insert(index + 1, contextualPreset);
			}
			else
			{
				// With no spare child, a new group is appended and its preset goes at the end of
				// the reference list.
				hidden = CreateGroup(groupName, _childrenData[groupName]);
				panel.Children.Add(hidden);
				RootComponent.CurrentPreset.References[groupName].Add(contextualPreset);
			}
			
			// Binds the new slot's preset and builds its own child groups.
			hidden.SetPreset(contextualPreset, true);

			UpdateRemoveButtons(panel);

			RootComponent.OnPreModify();
		}

		public void RemoveButton_Click(object sender, RoutedEventArgs e)
		{
			// The removed group is kept but moved to the end and collapsed, ready for reuse by
			// AddButton_Click.
			NovaWork curr = Util.TryFindParentByBase(sender as DependencyObject, typeof(NovaWork)) as NovaWork;
			KeyValuePair<string, SubGroupData> groupData = GetGroupData(curr.GetType());

			StackPanel panel = FindName(groupData.Value.StackPanelName) as StackPanel;

			string groupName = groupData.Key;
			// The index is read before the move. Example: removing B from [A,B,C] gives [A,C,B]
			// with B collapsed, and reference 1 is dropped.
			int index = panel.Children.IndexOf(curr);

			// Riaggiunge il padre dopo l'ultimo figlio
			panel.Children.Remove(curr);
			curr.Visibility = Visibility.Collapsed;
			panel.Children.Add(curr);
			
			// Ricostruisce la reference
			RootComponent.CurrentPreset.References[groupName].RemoveAt(index);
			
			
			UpdateRemoveButtons(panel);

			RootComponent.OnPreModify();
		}


		/// <summary>
		/// Zero visible children changes nothing. One visible child hides the remove button on
		/// child 0, which is the visible one since collapsed children sit at the end. More than one
		/// shows it on every child, collapsed ones included.
		/// </summary>
		private void UpdateRemoveButtons(StackPanel panel)
		{
			int visibleCount = panel.Children.OfType<UIElement>().Where(
				c => c.Visibility == Visibility.Visible).Count();

			if (visibleCount > 0)
			{
				if (visibleCount == 1)
				{
					NovaWork first = panel.Children[0] as NovaWork;
					GroupHeader header = first.FindName("GroupHeader") as GroupHeader;

					if (header != null)
					{
						header.RemoveButtonVisibility = Visibility.Collapsed;
					}
				}
				else if (visibleCount > 1)
				{
					foreach (UIElement element in panel.Children)
					{
						GroupHeader header = (element as NovaWork).FindName("GroupHeader") as GroupHeader;

						if (header != null)
						{
							header.RemoveButtonVisibility = Visibility.Visible;
						}
					}
				}
			}
			
		}

		public void PresetSelectionChanged(object sender, RoutedEventArgs args)
		{
			if (args is SelectionChangedEventArgs)
			{
				SelectionChangedEventArgs realEvent = args as SelectionChangedEventArgs;

				// An empty RemovedItems means an initial selection, not a user change.
				if (realEvent.RemovedItems.Count == 0)
				{
					return;
				}

				NovaWork senderGroup = Util.TryFindParentByBase(sender as DependencyObject, typeof(NovaWork)) as NovaWork;

				if (senderGroup != null && !senderGroup.IsAppChanging)
				{
					Preset oldPreset = realEvent.RemovedItems[0] as Preset;
					// A temporary preset that is left behind is dropped, which discards its
					// customizations.
					if (oldPreset != null && oldPreset.IsTemporary)
					{
						senderGroup.RootComponent.Presets.Remove(oldPreset);
					}

					KeyValuePair<string, SubGroupData> groupData = GetGroupData(senderGroup.GetType());

					StackPanel panel = FindName(groupData.Value.StackPanelName) as StackPanel;
					string groupName = groupData.Key;

					int index = panel.Children.IndexOf(senderGroup);
					
					if (senderGroup.RootComponent.SelectedPreset != null)
					{
						// The newly selected preset takes over the child references of the slot it
						// replaces, so the nested structure is kept.
						senderGroup.RootComponent.SelectedPreset.CopyReferences(RootComponent.CurrentPreset.References[groupName][index].References);

						RootComponent.CurrentPreset.References[groupName][index] = senderGroup.RootComponent.SelectedPreset;

						// Non-recursive, so the child's nested panels are not resized.
						senderGroup.SetPreset(senderGroup.RootComponent.SelectedPreset, false);

						RootComponent.OnPreModify();
					}
				}
			}
		}

		public void OnChildChanged()
		{
			if (ChildChangedEvent != null)
			{
				ChildChangedEvent(this);
			}
		}

		/// <summary>
		/// Stores the child's selected preset in this group's current reference list at the child's
		/// position in its panel; does nothing when SelectedPreset is null.
		/// </summary>
		public void ChildChangedEventHandler(object sender)
		{
			NovaWork group = sender as NovaWork;

			KeyValuePair<string, SubGroupData> groupData = GetGroupData(group.GetType());

			StackPanel panel = FindName(groupData.Value.StackPanelName) as StackPanel;
			string groupName = groupData.Key;

			int index = panel.Children.IndexOf(group);

			if (group.RootComponent.SelectedPreset != null)
			{
				RootComponent.CurrentPreset.References[groupName][index] = group.RootComponent.SelectedPreset;
			}
		}

		#endregion
	}
}
