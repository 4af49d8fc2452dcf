using EVDELIX.Common;
using static EVDELIX.Common.Features;
using EVDELIX.Gui;
using EVDELIX.Util;
using NinjaTrader.Gui.Tools;
using NinjaTrader.NinjaScript;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace EVDELIX.Core.Render
{
	/// <summary>
	/// Keeps, per UI element, one BindingCommandGroup per hot key; each group owns a KeyBinding
	/// added to that element's InputBindings. All dictionary access locks the dictionary itself.
	/// </summary>
	class HotKeyBindingManager : ObjectBase
	{
		// memory
		#region memory

		// key is element, value is list of group's commands 
		private Dictionary<UIElement, List<BindingCommandGroup>> RegisteredBindings = new Dictionary<UIElement, List<BindingCommandGroup>>();

		#endregion

		// singleton
		#region singleton

		private static HotKeyBindingManager instance = null;
		/// <summary>
		/// Gets MarketProfitPack's HotKeyBindingManager instance for management work with hot keys.
		/// </summary>
		public static HotKeyBindingManager Instance
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// The instance is created lazily without a lock, so two threads reading it at the
				// same time could each create an instance.
				if (instance == null)
				{
					instance = new HotKeyBindingManager();
				}
				return instance;
			}
		}

		#endregion

		// life circle
		#region life circle

		#region AddOrUpdateHotKeyMenuAction

		/// <summary>
		/// Adds or updates hot key action for specified renderer and menu item tag.
		/// </summary>
		/// <param name="renderer">Specifies renderer what is owner for menu items.</param>
		/// <param name="menuItemTag">Specifies unique name for menu item and hot key.</param>
		/// <param name="commandName">Specifies command name for outside accessing.</param>
		/// <param name="hotKey">Sets hot key value.</param>
		/// <param name="additionalAction">Specifies additional handler what executes with command target.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddOrUpdateHotKeyMenuAction(IRenderer renderer, string menuItemTag, string commandName, string hotKey, Action additionalAction = null)
		{
			if (renderer == null || string.IsNullOrEmpty(menuItemTag) || string.IsNullOrEmpty(commandName))
			{
				return;
			}

			// Names are stored in lower case, so lookups and removals are case-insensitive as long
			// as every caller goes through these public methods.
			commandName = commandName.ToLower();

			// Any existing command with this name for this renderer is removed first, so a call
			// with an invalid or empty hot key works as a plain removal and the method is
			// idempotent for repeated updates.
			UnregisterCommand(renderer, commandName);

			if (!ValidateUtil.IsHotKey(hotKey))
			{
				PrintAllBindings(string.Format("{0}.{1} menuItemTag = '{2}'; commandName = '{3}'; hotKey = '{4}'",
					MethodBase.GetCurrentMethod().Name,
					GetEngineId(renderer),
					menuItemTag,
					commandName,
					hotKey));
				return;
			}

			Gui.MenuDef menuDef = Binding.GetProperty(renderer, "MenuDef") as MenuDef;
			if (menuDef == null )
			{
				return;
			}

			NTMenuItem menuItem = MenuUtil.FindMenuItemWithTag(menuDef, menuItemTag) as NTMenuItem;
			if (menuItem == null)
			{
				return;
			}

			if (!menuItem.Dispatcher.HasShutdownStarted && !menuItem.Dispatcher.HasShutdownFinished)
			{
				// The shortcut text beside the menu entry must be set on the menu item's own UI
				// thread. Invoke blocks the caller until the UI thread runs it, so calling this
				// while holding a lock the UI thread needs would deadlock.
				menuItem.Dispatcher.Invoke(new Action(() => menuItem.InputGestureText = hotKey), DispatcherPriority.Background);
			}

			// Pressing the key raises the menu item's Click event, so the hot key behaves exactly
			// as if the user clicked the entry.
			MenuItemCommand menuItemCommand = new MenuItemCommand(
				renderer,
				commandName,
				new Action<object>(parameter => menuItem.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent))),
				null
			);

			// Bindings are attached to the chart control, so the keys only work while that control
			// or a child has keyboard focus; if the chart control is null nothing is registered.
			RegisterCommand(renderer.Helper.ChartControl as UIElement, hotKey, menuItemCommand);

			// The additional action is registered under the same name and hot key, so it runs
			// after the menu click in the same group and is removed together with it.
			if (additionalAction != null)
			{
				ActionCommand command = new ActionCommand(
					renderer,
					commandName,
					additionalAction
				);

				RegisterCommand(renderer.Helper.ChartControl as UIElement, hotKey, command);
			}

			PrintAllBindings(string.Format("{0}.{1} menuItemTag = '{2}'; commandName = '{3}'; hotKey = '{4}'",
					MethodBase.GetCurrentMethod().Name,
					GetEngineId(renderer),
					menuItemTag,
					commandName,
					hotKey));
		}

		#endregion

		#region AddOrUpdateHotKeyAction

		/// <summary>
		/// Adds or updates hot key action for specified renderer only with command.
		/// </summary>
		/// <param name="renderer">Specifies renderer what is owner for menu items.</param>
		/// <param name="commandName">Specifies command name for outside accessing.</param>
		/// <param name="hotKey">Sets hot key value.</param>
		/// <param name="action">Specifies handler what executes with command target.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddOrUpdateHotKeyAction(IRenderer renderer, string commandName, string hotKey,
			Action action)
		{
			if (renderer == null || string.IsNullOrEmpty(commandName))
			{
				return;
			}

			commandName = commandName.ToLower();

			this.UnregisterCommand(renderer, commandName);

			// An invalid hot key or null action leaves the command removed and registers nothing,
			// turning this call into an unbind.
			if (ValidateUtil.IsHotKey(hotKey) && action != null)
			{
				ActionCommand item = new ActionCommand(renderer, commandName, action);

				RegisterCommand(renderer.Helper.ChartControl as UIElement, hotKey, item);
			}

			PrintAllBindings(string.Format("{0}.{1} commandName = '{2}'; hotKey = '{3}'",
				MethodBase.GetCurrentMethod().Name,
				GetEngineId(renderer),
				commandName,
				hotKey));
		}

		#endregion

		#region UnregisterAllBindings

		/// <summary>
		/// Removes specified renderer's and it element commands and their bindings.
		/// </summary>
		/// <param name="renderer">Specifies renderer for checking.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void UnregisterAllBindings(IRenderer renderer)
		{
			if (renderer == null)
			{
				return;
			}

			// An empty name removes every command this renderer owns on every element.
			UnregisterCommand(renderer, "");

			PrintAllBindings(string.Format("{0}.{1}",
				MethodBase.GetCurrentMethod().Name,
				GetEngineId(renderer)));
		}

		#endregion

		#region RegisterCommand

		/// <summary>
		/// Registeres renderer command with InputBinging to element.
		/// </summary>
		/// <param name="element">Specifies UIElement for register InputBinging and save renderer command with it.</param>
		/// <param name="hotKey">Specifies hot key value.</param>
		/// <param name="command">Specifies ICommand what will bind from element.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RegisterCommand(UIElement element, string hotKey, IRendererCommand command)
		{
			if (element == null)
			{
				return;
			}

			if (ValidateUtil.IsHotKey(hotKey) && command != null)
			{
				BindingCommandGroup group = null;
				Dictionary<UIElement, List<BindingCommandGroup>> bindings = Instance.RegisteredBindings;
				bool @lock = false;

				try
				{
					Monitor.Enter(bindings, ref @lock);

					if (!Instance.RegisteredBindings.ContainsKey(element))
					{
						Instance.RegisteredBindings.Add(element, new List<BindingCommandGroup>());
					}
				}
				finally
				{
					if (@lock == true)
					{
						Monitor.Exit(bindings);
					}
				}

				// The lock is released and taken again here, so another thread could remove the
				// element's empty entry in between; the indexer below then throws
				// KeyNotFoundException.
				group = null;
				bindings = Instance.RegisteredBindings;
				@lock = false;

				try
				{
					Monitor.Enter(bindings, ref @lock);

					// Commands sharing the same hot key string on one element share one group and
					// one KeyBinding, so one key press runs all of them in order. Matching is by
					// exact string, so two spellings of the same gesture make two groups.
					group = Instance.RegisteredBindings[element].Find((BindingCommandGroup g) => g.HotKey == hotKey);
					if (group == null)
					{
						group = new BindingCommandGroup(hotKey);
						// RegisterElementBindings takes the same monitor again, which is allowed
						// because Monitor is re-entrant on the owning thread.
						this.RegisterElementBindings(element, group);
					}

					group.AddCommand(command);
				}
				finally
				{
					if (@lock == true)
					{
						Monitor.Exit(bindings);
					}
				}
			}
		}

		#endregion

		#region UnregisterCommand

		/// <summary>
		/// Unregisters renderer command and it bindings from element.
		/// </summary>
		/// <param name="renderer">Specifies renderer what will remove from element.</param>
		/// <param name="commandName">Specifies command with renderer for remove.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UnregisterCommand(IRenderer renderer, string commandName)
		{
			if (renderer == null)
			{
				return;
			}

			Dictionary<UIElement, List<BindingCommandGroup>> bindings = Instance.RegisteredBindings;
			bool @lock = false;
			try
			{
				Monitor.Enter(bindings, ref @lock);

				// Keys are copied to an array because UnregisterElementBindings can remove an
				// element from the dictionary while this loop is running.
				foreach (
					UIElement element in
						Instance.RegisteredBindings.Keys.ToArray()
					)
				{
					List<BindingCommandGroup> groups = Instance.RegisteredBindings[element];

					// Iterating backwards lets UnregisterElementBindings remove the current group
					// from this list without shifting the groups still to be visited.
					for (int i = groups.Count - 1; i >= 0; i--)
					{
						BindingCommandGroup bindingCommandGroup = groups[i];
						if (bindingCommandGroup == null)
						{
							continue;
						}

						bindingCommandGroup.RemoveCommand(renderer, commandName);

						// A group left with no commands is unbound from its element, and the
						// element entry itself is dropped once it has no groups left.
						if (bindingCommandGroup.GetCommandsCount() == 0)
						{
							this.UnregisterElementBindings(element, bindingCommandGroup);
						}
					}
				}
			}
			finally
			{
				if (@lock == true)
				{
					Monitor.Exit(bindings);
				}
			}
		}

		#endregion

		#region RegisterElementBindings & UnregisterElementBindings

		/// <summary>
		/// Adds group to the element's registered groups and binds it to this element.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RegisterElementBindings(UIElement element, BindingCommandGroup group)
		{
			if (element == null || group == null)
			{
				return;
			}

			Dictionary<UIElement, List<BindingCommandGroup>> bindings = Instance.RegisteredBindings;
			bool @lock = false;
			try
			{
				Monitor.Enter(bindings, ref @lock);

				Instance.RegisteredBindings[element].Add(group);

				if (!element.Dispatcher.HasShutdownStarted && !element.Dispatcher.HasShutdownFinished)
				{
					// InputBindings belongs to the element's UI thread, so the add is marshalled
					// through its Dispatcher; a dispatcher that is shutting down is skipped,
					// leaving the group recorded but not bound.
					element.Dispatcher.Invoke(new Action(() => element.InputBindings.Add(group.Binding)), DispatcherPriority.Background);
				}
			}
			finally
			{
				if (@lock == true)
				{
					Monitor.Exit(bindings);
				}
			}
		}

		/// <summary>
		/// Registeres unbinding from element and checks this element if it is already registered or not.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UnregisterElementBindings(UIElement element, BindingCommandGroup group)
		{
			if (element == null || group == null)
			{
				return;
			}

			if ((RegisteredBindings != null) == true)
			{
				Dictionary<UIElement, List<BindingCommandGroup>> bindings = RegisteredBindings;
				bool @lock = false;
				try
				{
					Monitor.Enter(bindings, ref @lock);

					if (Instance.RegisteredBindings.ContainsKey(element) == true)
					{
						if (!element.Dispatcher.HasShutdownStarted && !element.Dispatcher.HasShutdownFinished)
						{
							// The removal is marshalled to the UI thread like the add, and the
							// group is dropped from the dictionary even when the dispatcher is
							// shutting down.
							element.Dispatcher.Invoke(new Action(() => element.InputBindings.Remove(group.Binding)), DispatcherPriority.Background);
						}

						Instance.RegisteredBindings[element].Remove(group);
						if (Instance.RegisteredBindings[element].Count == 0)
						{
							Instance.RegisteredBindings.Remove(element);
						}
					}
				}
				finally
				{
					if (@lock == true)
					{
						Monitor.Exit(bindings);
					}
				}
			}
		}

		#endregion
	
		#region GetEngineId

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string GetEngineId(IRenderer renderer)
		{
			if (renderer == null)
			{
				return "";
			}

			// Returns an empty string when the renderer has no Engine property value, so log lines
			// stay printable for partly built renderers.
			IEngine engine = Binding.GetProperty(renderer, "Engine") as IEngine;
			if (engine == null)
			{
				return "";
			}

			return string.Format("{0}(selected - {1} n source - {2})",
				engine.ProductName,
				engine.InternalId,
				engine.Source.InternalId);
		}

		#endregion

		#region PrintAllBindings

		/// <summary>
		/// This is a debug method!
		/// Prints all currently registered bindings in to the log file.
		/// </summary>
		/// <param name="message">the begining message of prontiong bindings.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PrintAllBindings(string message)
		{
			// Only a line feed is used, not Environment.NewLine, so the log has Unix-style line
			// breaks.
			string newLine = "\n";

			message = message + newLine;

			// Locks the same dictionary as the registration methods, so the dump does not see a
			// half-updated state.
			lock (RegisteredBindings)
			{
				foreach (UIElement key in Instance.RegisteredBindings.Keys)
				{
					if (key is NTMenuItem && ((key as NTMenuItem).Tag) != null)
					{
						message = message + string.Format("UIElement = {0}; MenuItemTag = '{1}'{2}", key.GetType().Name, (key as NTMenuItem).Tag.ToString(), newLine);
					}
					else
					{
						message = message + string.Format("UIElement = {0} Type{1}", key.GetType().Name, newLine);
					}

					foreach (BindingCommandGroup bindingCommandGroup in Instance.RegisteredBindings[key])
					{
						message = message + string.Format("\tGroup = hotKey: {0}{1}", bindingCommandGroup.HotKey, newLine);
						foreach (IRendererCommand rendererCommand in bindingCommandGroup.CommandsGroup.Commands)
						{
							message = message + string.Format("\t\tcommand = {0} name: {1} engine: {2}{3}", rendererCommand.GetType().Name, rendererCommand.Name, GetEngineId(rendererCommand.Renderer), newLine);
						}
					}
				}
			}

			this._WriteDebugAndPrint(message, FeatureDetail.HotKey, PrintTo.OutputTab1);
		}

		#endregion

		#endregion

		#region calsses BindingCommandGroup and IRendererCommand with implementations

		/// <summary>
		/// This class combine singular ICommand objects in to group. Using with InputBindingCollection class.
		/// </summary>
		private class BindingCommandGroup
		{
			#region properties

			private string hotKey = null;
			/// <summary>
			///  Gets or sets hot key value for key binding.
			/// </summary>
			public string HotKey
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return hotKey;
				}

				[MethodImpl(MethodImplOptions.NoInlining)]
				private set
				{
					hotKey = value;
				}
			}

			private KeyGesture keyGesture = null;
			/// <summary>
			/// Gets or sets key gesture for key binding.
			/// </summary>
			public KeyGesture KeyGesture
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return keyGesture;
				}

				[MethodImpl(MethodImplOptions.NoInlining)]
				private set
				{
					keyGesture = value;
				}
			}

			private InputBinding binding = null;
			/// <summary>
			/// Gets or sets input binding.
			/// </summary>
			public InputBinding Binding
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return binding;
				}

				[MethodImpl(MethodImplOptions.NoInlining)]
				private set
				{
					binding = value;
				}
			}

			private ActionCommandGroup commandsGroup = null;
			/// <summary>
			/// Gets or sets commands collection.
			/// </summary>
			public ActionCommandGroup CommandsGroup
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return commandsGroup;
				}

				[MethodImpl(MethodImplOptions.NoInlining)]
				private set
				{
					commandsGroup = value;
				}
			}

			#endregion

			#region constructor / destructor

			/// <summary>
			/// Represents a singular element of a row that contains one ICommand and other information.
			/// </summary>
			/// <param name="hotKey">Specifies hot key and not changes.</param>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public BindingCommandGroup(string hotKey)
			{
				HotKey = hotKey;
				// make key gesture
				KeyGesture = new KeyGestureConverter().ConvertFromString(hotKey) as KeyGesture;
				// make commands group
				CommandsGroup = new ActionCommandGroup();
				// The binding points at the composite command, so commands added to the group
				// later are picked up without rebinding.
				Binding = new KeyBinding(CommandsGroup, KeyGesture);
			}

			#endregion
		
			// public methods
			#region public methods

			#region HasCommand

			/// <summary>
			/// Check command of name and callback equals
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool HasCommand(IRenderer renderer, string name) => CommandsGroup.Commands.Any(c => c.Renderer == renderer && c.Name == name);

			#endregion

			#region AddCommand

			/// <summary>
			/// Adds specified command in commands group.
			/// </summary>
			/// <param name="command">The object what will adding in commands group.</param>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public void AddCommand(IRendererCommand command)
			{
				if (command != null)
				{
					this.CommandsGroup.Commands.Add(command);
				}
			}

			#endregion

			#region RemoveCommand

			/// <summary>
			/// Removes renderer command by name for specified renderer.
			/// </summary>
			/// <param name="renderer">Renderer owner for command with name.</param>
			/// <param name="commandName">Command with name for remove from commands group.</param>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public void RemoveCommand(IRenderer renderer, string commandName)
			{
				// The matches are copied to an array before removal, because removing from the
				// observable collection while enumerating the Where query would throw.
				bool notCheckName = string.IsNullOrEmpty(commandName);
				IRendererCommand[] items = this.CommandsGroup.Commands.Where<IRendererCommand>(
					(IRendererCommand c) => c.Renderer == renderer && (notCheckName || c.Name == commandName)).ToArray<IRendererCommand>();
				for (int i = 0; i < items.Length; i++)
				{
					IRendererCommand rendererCommand = items[i];
					this.CommandsGroup.Commands.Remove(rendererCommand);
				}
			}

			#endregion

			#region GetCommandsCount

			/// <summary>
			/// Gets the commands count in this group.
			/// </summary>
			/// <returns>integer of commands count in this group</returns>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public int GetCommandsCount()
			{
				return this.CommandsGroup.Commands.Count;
			}

			#endregion
		
			#endregion
		}

		private class MenuItemCommand : RelayCommand, IRendererCommand
		{
			private IRenderer renderer = null;
			public IRenderer Renderer
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return renderer;
				}

				[MethodImpl(MethodImplOptions.NoInlining)]
				private set
				{
					renderer = value;
				}
			}

			private string name = null;
			public string Name
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return name;
				}

				[MethodImpl(MethodImplOptions.NoInlining)]
				private set
				{
					name = value;
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public MenuItemCommand(IRenderer renderer, string commandName, Action<object> execute, Func<object, bool> canExecute = null)
				: base(execute, canExecute)
			{
				Renderer = renderer;
				Name = commandName;
			}
		}

		private class ActionCommand : IRendererCommand
		{
			private Action action = null;
			private IRenderer renderer = null;
			public IRenderer Renderer
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return renderer;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				private set
				{
					renderer = value;
				}
			}

			private string name = null;
			public string Name
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return name;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				private set
				{
					name = value;
				}
			}

			private EventHandler canExecuteChanged;

			/// <summary>
			/// Occurs when changes occur that affect whether the command should execute.
			/// </summary>
			public event EventHandler CanExecuteChanged
			{
				// Lock-free add: the combined delegate is swapped in with CompareExchange and
				// retried if another thread changed the field in between.
				[MethodImpl(MethodImplOptions.NoInlining)]
				add
				{
					EventHandler value2;
					EventHandler eventHandler = canExecuteChanged;
					do
					{
						value2 = eventHandler;
						EventHandler value3 = (EventHandler)EventHandler.Combine(value2, value);
						eventHandler = Interlocked.CompareExchange(ref canExecuteChanged, value3, value2);
					}
					while (eventHandler != value2);
				}

				[MethodImpl(MethodImplOptions.NoInlining)]
				remove
				{
					EventHandler value2;
					EventHandler eventHandler = canExecuteChanged;
					do
					{
						value2 = eventHandler;
						EventHandler value3 = (EventHandler)EventHandler.Remove(value2, value);
						eventHandler = Interlocked.CompareExchange(ref canExecuteChanged, value3, value2);
					}
					while (eventHandler != value2);
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public ActionCommand(IRenderer renderer, string commandName, Action action)
			{
				Renderer = renderer;
				this.action = action;
				Name = commandName;
			}

			/// <summary>
			/// Returns a value indicating whether to execute.
			/// </summary>
			/// <param name="parameter">object parameter from controll</param>
			/// <returns>true</returns>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool CanExecute(object parameter)
			{
				// Always true, so ActionCommand never blocks the group and never needs to raise
				// CanExecuteChanged.
				return true;
			}

			/// <summary>
			/// Executes the command.
			/// </summary>
			/// <param name="parameter">not uses</param>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public void Execute(object parameter)
			{
				if (action != null)
				{
					action();
				}
			}
		}

		/// <summary>
		/// This class is observeble commands group class.
		/// </summary>
		private class ActionCommandGroup : ICommand
		{
			#region fields ...

			private ObservableCollection<IRendererCommand> commands = null;

			#endregion

			#region properties ...

			/// <summary>
			/// Gets a list of Actions commands.
			/// </summary>
			public ObservableCollection<IRendererCommand> Commands
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					if (commands == null)
					{
						commands = new ObservableCollection<IRendererCommand>();
						// The collection is created on first access, and every later add or remove
						// is tracked so the group can relay CanExecuteChanged of its child
						// commands.
						commands.CollectionChanged += OnCommandsCollectionChangedHandler;
					}

					return commands;
				}
			}

			#endregion

			/// <summary>
			/// Create instance of ActionCommandGroup and adds event handler.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public ActionCommandGroup()
			{
				// No handler can be subscribed yet during construction, so this raise has no
				// effect.
				callCanExecuteChanged();
			}

			# region methods ...

			#region base class overrides and interface implementations

			#region ICommand implementation

			[MethodImpl(MethodImplOptions.NoInlining)]
			private void OnCommandsCollectionChangedHandler(object sender, NotifyCollectionChangedEventArgs e)
			{
				// Child handlers are hooked on add and unhooked on remove, so a removed command no
				// longer keeps this group alive through its event. A Reset action carries no
				// OldItems and would leave them hooked.
				if (e.NewItems != null && e.NewItems.Count > 0)
				{
					foreach (ICommand command in e.NewItems)
					{
						command.CanExecuteChanged += OnChildCommandCanExecuteChangedHandler;
					}
				}

				if (e.OldItems != null && e.OldItems.Count > 0)
				{
					foreach (ICommand command in e.OldItems)
					{
						command.CanExecuteChanged -= OnChildCommandCanExecuteChangedHandler;
					}
				}

				callCanExecuteChanged();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			private void OnChildCommandCanExecuteChangedHandler(object sender, EventArgs e)
			{
				callCanExecuteChanged();
			}

			#region CanExecuteChanged
			/// <summary>
			/// Occurs when changes occur that affect whether the command should execute.
			/// </summary>
			public event EventHandler CanExecuteChanged
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				add
				{
					EventHandler value2;
					EventHandler eventHandler = canExecuteChanged;
					do
					{
						value2 = eventHandler;
						EventHandler value3 = (EventHandler)EventHandler.Combine(value2, value);
						eventHandler = Interlocked.CompareExchange(ref canExecuteChanged, value3, value2);
					}
					while (eventHandler != value2);
				}

				[MethodImpl(MethodImplOptions.NoInlining)]
				remove
				{
					EventHandler value2;
					EventHandler eventHandler = canExecuteChanged;
					do
					{
						value2 = eventHandler;
						EventHandler value3 = (EventHandler)EventHandler.Remove(value2, value);
						eventHandler = Interlocked.CompareExchange(ref canExecuteChanged, value3, value2);
					}
					while (eventHandler != value2);
				}
			}
			private EventHandler canExecuteChanged;
			#endregion
		
			/// <summary>
			/// Execute command from commands collection.
			/// </summary>
			/// <param name="parameter">Sends to execute command like parameter.</param>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public void Execute(object parameter)
			{
				// Commands run in the order they were added; an exception from one stops the rest
				// for that key press.
				foreach (ICommand command in Commands)
				{
					command.Execute(parameter);
				}
			}

			/// <summary>
			/// Returns a value indicating whether all the commands in command collection have the potential to execute.
			/// </summary>
			/// <param name="parameter">Sends to execute command like parameter.</param>
			/// <returns>true if all the commands in command collection have the potential to execute or false if not.</returns>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool CanExecute(object parameter)
			{
				// The group is executable only when every child is; an empty group returns true.
				foreach (ICommand command in Commands)
				{
					if (!command.CanExecute(parameter))
					{
						return false;
					}
				}
				return true;
			}
			#endregion
		
			#endregion

			#region CanExecuteChanged support
			/// <summary>
			/// Evaluates if the command can be executed then calls CanExecuteChanged.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			protected virtual void callCanExecuteChanged()
			{
				EventHandler eventHandler = canExecuteChanged;
				if (eventHandler != null)
				{
					eventHandler(this, EventArgs.Empty);
				}
			}
			#endregion

			#endregion
		}

		private interface IRendererCommand : ICommand
		{
			IRenderer Renderer { get; }
			string Name { get; }
		}

		#endregion
	}
}
