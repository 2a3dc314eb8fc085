/*
 * Command history manager. Do runs a command and records it. Undo and Redo move commands between
 * two lists used as stacks, whose last element is the top. Every performed, undone or redone
 * command passes through OnCommandPerformed, which marks the scene altered, batches action logs
 * and raises OnRegisterActivity. Commands other than the three selection types are refused while
 * BlockCommandsAlteringScene is set. PushUndoStack and PopUndoStack go in pairs: the push saves
 * both lists, and the pop discards the nested commands and restores the saved lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JetBrains.Annotations;
using LogModules.LogSender;
using LORREDOR.Command;
using LORREDOR.Displayer.Commands;
using UnityEngine;
using Zenject;

/// <summary>
/// Builds and performs the commands, keeps the undo and redo histories and the log of the performed actions.
/// </summary>
public class CommandManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake and cleared in OnDestroy only by that same object; a later instance
    /// removes its own component instead of replacing it.
    /// </summary>
    private static CommandManager m_instance;

    /// <summary>
    /// These commands count as not altering the scene; AltersScene compares exact runtime types
    /// with GetType(), so a subclass of one of them is treated as altering.
    /// </summary>
    private static readonly Type[] m_selectionCommandTypes = { typeof(SelectCommand), typeof(AddToSelectionCommand), typeof(RemoveFromSelectionCommand) };

    /// <summary>
    /// Once a Do pushes the history past this size, the oldest command is dropped; with 100, the
    /// 101st command discards the first one.
    /// </summary>
    public int m_maxUndoCount = 100;
    /// <summary>
    /// Action logs are batched: when this many have piled up, they are enqueued on the sender in
    /// one call.
    /// </summary>
    public int m_commandLogFlushCount = 20;

    private List<ICommand> m_undoStack = new List<ICommand>();
    /// <summary>
    /// Emptied by every successful Do, since a new command invalidates the commands that were
    /// undone.
    /// </summary>
    private List<ICommand> m_redoStack = new List<ICommand>();
    /// <summary>
    /// Holds the outer undo and redo lists while a nested history from PushUndoStack is active; the
    /// last pushed pair is restored first.
    /// </summary>
    private readonly Stack<KeyValuePair<List<ICommand>, List<ICommand>>> m_savedStacks = new Stack<KeyValuePair<List<ICommand>, List<ICommand>>>();
    /// <summary>
    /// Pending action logs not yet handed to the sender.
    /// </summary>
    private readonly List<IActionLog> m_commandLog = new List<IActionLog>();

    private ActionLogFactory _actionLogFactory;
    private ILogSender<IActionLog> _actionLogSender;

    /// <summary>
    /// Raised after each performed, undone or redone command, whether or not it alters the scene.
    /// </summary>
    public event Action OnRegisterActivity;

    /// <summary>
    /// Set by any scene-altering command, undo or redo, and cleared only by a successful guideline
    /// save.
    /// </summary>
    public bool IsSceneAltered { get; private set; }

    /// <summary>
    /// True by default, so scene-altering commands, undos and redos are refused until something
    /// sets it to false; selection commands are never blocked by it.
    /// </summary>
    public bool BlockCommandsAlteringScene { get; set; } = true;

    public static CommandManager GetInstance()
    {
        return m_instance;
    }

    /// <summary>
    /// Called by Zenject; when it is not called, both fields stay null and no action logs are built
    /// or sent.
    /// </summary>
    [Inject]
    [UsedImplicitly]
    private void Init(ActionLogFactory actionLogFactory, ILogSender<IActionLog> actionLogSender)
    {
        _actionLogFactory = actionLogFactory;
        _actionLogSender = actionLogSender;
    }

    private void Awake()
    {
        // A second instance logs an error and removes only its own component, leaving the first
        // one registered.
        if (m_instance != null)
        {
            Logger.LogError("Command manager must be a singleton!\n");
            Destroy(this);
            return;
        }
        m_instance = this;
    }

    private void Start()
    {
        // The null-conditional skips the callback when no SceneManager exists at start, and then
        // no save ever resets IsSceneAltered.
        SceneManager.GetInstance()?.AddOnGuidelineSavedCallback(OnGuidelineSaved);
    }

    private void OnDestroy()
    {
        if (m_instance == this)
        {
            m_instance = null;
        }
    }

    /// <summary>
    /// A failed save leaves the scene marked as altered.
    /// </summary>
    private void OnGuidelineSaved(bool success)
    {
        if (success)
        {
            IsSceneAltered = false;
        }
    }

    /// <summary>
    /// Builds a command of type T by reflection and performs it; returns false when no constructor
    /// fits, or when the command is refused or fails. A null argument array is treated as no
    /// arguments.
    /// </summary>
    public bool SetCommand<T>(params object[] ctorArgs) where T : ICommand
    {
        ICommand command = CreateCommand(typeof(T), ctorArgs ?? new object[0]);
        if (command == null)
        {
            return false;
        }
        return Do(command);
    }

    /// <summary>
    /// The command runs first and is recorded only once it succeeds, so a failed command leaves
    /// both histories, including the redo one, untouched.
    /// </summary>
    public bool Do(ICommand command)
    {
        bool altersScene = AltersScene(command);
        if (altersScene && BlockCommandsAlteringScene)
        {
            Logger.LogWarning("Command " + command.GetName() + " refused : commands altering the scene are blocked\n");
            return false;
        }

        if (!command.Do())
        {
            return false;
        }

        m_undoStack.Add(command);
        // Only the oldest command is trimmed per call, after it is told that it leaves the
        // history.
        if (m_undoStack.Count > m_maxUndoCount)
        {
            m_undoStack[0].OnDiscardFromUndoHistory();
            m_undoStack.RemoveAt(0);
        }
        ClearRedoStack();

        // The logged name is the bare command name; Undo and Redo prefix it with undo_ and redo_.
        OnCommandPerformed(command, command.GetName(), altersScene);
        return true;
    }

    public void Undo()
    {
        // A synchronized command still in progress cannot be undone yet; any other command counts
        // as done.
        if (m_undoStack.Count == 0 || !IsCommandDone(m_undoStack[m_undoStack.Count - 1]))
        {
            return;
        }
        ICommand command = m_undoStack[m_undoStack.Count - 1];
        bool altersScene = AltersScene(command);
        if (altersScene && BlockCommandsAlteringScene)
        {
            Logger.LogWarning("Undo of " + command.GetName() + " refused : commands altering the scene are blocked\n");
            return;
        }

        // The command is removed before Undo runs and no result of Undo is used, so from here it
        // always goes to the redo history.
        m_undoStack.RemoveAt(m_undoStack.Count - 1);
        command.Undo();
        m_redoStack.Add(command);

        OnCommandPerformed(command, "undo_" + command.GetName(), altersScene);
    }

    /// <summary>
    /// On success, the command returns to the undo history and the rest of the redo history stays
    /// available.
    /// </summary>
    public void Redo()
    {
        if (m_redoStack.Count == 0)
        {
            return;
        }
        ICommand command = m_redoStack[m_redoStack.Count - 1];
        bool altersScene = AltersScene(command);
        if (altersScene && BlockCommandsAlteringScene)
        {
            Logger.LogWarning("Redo of " + command.GetName() + " refused : commands altering the scene are blocked\n");
            return;
        }

        m_redoStack.RemoveAt(m_redoStack.Count - 1);
        // A command that fails to redo is dropped for good: it is told that it leaves the redo
        // history and goes back on neither stack.
        if (!command.Do())
        {
            command.OnDiscardFromRedoHistory();
            return;
        }
        m_undoStack.Add(command);

        OnCommandPerformed(command, "redo_" + command.GetName(), altersScene);
    }

    /// <summary>
    /// The loop is bounded by the starting count because Undo can return without removing anything
    /// (blocked or not yet done). For example, with 3 commands and a blocked top, this makes three
    /// no-op calls and stops.
    /// </summary>
    public void UndoAll()
    {
        int count = m_undoStack.Count;
        for (int i = 0; i < count && m_undoStack.Count > 0; ++i)
        {
            Undo();
        }
    }

    /// <summary>
    /// Returns the live list, not a copy; after PushUndoStack or PopUndoStack the manager uses
    /// another list, so a held reference no longer reflects the history.
    /// </summary>
    public List<ICommand> GetUndoStack()
    {
        return m_undoStack;
    }

    public List<ICommand> GetRedoStack()
    {
        return m_redoStack;
    }

    /// <summary>
    /// Starts a new history nested in the current one (e.g. an item modification session).
    /// </summary>
    public void PushUndoStack()
    {
        m_savedStacks.Push(new KeyValuePair<List<ICommand>, List<ICommand>>(m_undoStack, m_redoStack));
        m_undoStack = new List<ICommand>();
        m_redoStack = new List<ICommand>();
    }

    /// <summary>
    /// Ends the nested history: its commands are kept as done and leave the history.
    /// </summary>
    public void PopUndoStack()
    {
        // Without a matching push, the call only warns and leaves the current history intact.
        if (m_savedStacks.Count == 0)
        {
            Logger.LogWarning("No undo stack to pop\n");
            return;
        }

        // Nested commands are discarded newest first without being undone, so their effects stay
        // while they leave the history.
        for (int i = m_undoStack.Count - 1; i >= 0; --i)
        {
            m_undoStack[i].OnDiscardFromUndoHistory();
        }
        ClearRedoStack();

        // The outer lists come back as they were before the push, with their redo commands.
        var saved = m_savedStacks.Pop();
        m_undoStack = saved.Key;
        m_redoStack = saved.Value;
    }

    /// <summary>
    /// The pending list is emptied before the sender is checked, so without a sender the logs are
    /// dropped.
    /// </summary>
    public void FlushCommandLog(bool immediate)
    {
        if (m_commandLog.Count == 0)
        {
            return;
        }

        // A copy is handed over, so m_commandLog can be cleared and refilled while the sender
        // holds the batch.
        var logs = new List<IActionLog>(m_commandLog);
        m_commandLog.Clear();

        if (_actionLogSender == null)
        {
            return;
        }

        if (immediate)
        {
            if (!_actionLogSender.Send(logs))
            {
                // A failed immediate send only warns; the batch is not kept for a retry.
                Logger.LogWarning("Could not send " + logs.Count + " command logs\n");
            }
        }
        else
        {
            _actionLogSender.Enqueue(logs);
        }
    }

    private void ClearRedoStack()
    {
        // Commands are discarded from newest to oldest before the list is emptied.
        for (int i = m_redoStack.Count - 1; i >= 0; --i)
        {
            m_redoStack[i].OnDiscardFromRedoHistory();
        }
        m_redoStack.Clear();
    }

    private void OnCommandPerformed(ICommand command, string actionName, bool altersScene)
    {
        if (altersScene)
        {
            IsSceneAltered = true;
        }

        Logger.Log("Command : " + actionName + "\n");
        if (_actionLogFactory != null)
        {
            m_commandLog.Add(_actionLogFactory.Create(actionName));
            // Checked after the add, so with 20 the twentieth log triggers a queued flush and the
            // list starts empty again.
            if (m_commandLog.Count >= m_commandLogFlushCount)
            {
                FlushCommandLog(false);
            }
        }

        // Raised last, after the scene flag and the log are updated.
        OnRegisterActivity?.Invoke();
    }

    private static bool IsCommandDone(ICommand command)
    {
        var synchronizedCommand = command as ISynchronizedCommand;
        // Only an ISynchronizedCommand can report that it is not done.
        return synchronizedCommand == null || synchronizedCommand.IsDone();
    }

    private static bool AltersScene(ICommand command)
    {
        return Array.IndexOf(m_selectionCommandTypes, command.GetType()) < 0;
    }

    private static ICommand CreateCommand(Type type, object[] args)
    {
        // Tries constructors, public or not, from fewest parameters up, and invokes the first that
        // accepts the arguments in order; OrderBy keeps the reflection order among equal counts.
        // For ctors (Item) and (Item, bool flag = false), the args {item} pick the first one; with
        // only the second, the values become {item, false}.
        foreach (ConstructorInfo ctor in type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).OrderBy(c => c.GetParameters().Length))
        {
            ParameterInfo[] parameters = ctor.GetParameters();
            if (args.Length > parameters.Length)
            {
                // A constructor with fewer parameters than arguments can never match.
                continue;
            }

            var values = new object[parameters.Length];
            bool matches = true;
            for (int i = 0; i < parameters.Length && matches; ++i)
            {
                Type parameterType = parameters[i].ParameterType;
                if (i >= args.Length)
                {
                    // Parameters past the given arguments must have default values, which are then
                    // passed.
                    matches = parameters[i].HasDefaultValue;
                    values[i] = matches ? parameters[i].DefaultValue : null;
                }
                else if (args[i] == null)
                {
                    // A null argument fits any reference or Nullable<T> parameter and is passed as
                    // null; any other value type rejects it.
                    matches = !parameterType.IsValueType || Nullable.GetUnderlyingType(parameterType) != null;
                }
                else
                {
                    // IsInstanceOfType accepts derived types and interface implementations but no
                    // conversions, so an int argument does not fit a float parameter.
                    matches = parameterType.IsInstanceOfType(args[i]);
                    values[i] = args[i];
                }
            }

            if (matches)
            {
                return (ICommand)ctor.Invoke(values);
            }
        }

        // Reached when no constructor fits; the caller gets null.
        Logger.LogError("No constructor of " + type.Name + " takes the " + args.Length + " given arguments\n");
        return null;
    }
}
