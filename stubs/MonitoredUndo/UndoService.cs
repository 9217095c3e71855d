// Stand-in for the MonitoredUndo library (not served by NuGet): an undo history per root object, with the
// members the VelmeBex form uses. Undo and redo really run the recorded changes.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace MonitoredUndo
{
    public class UndoService
    {
        private readonly ConditionalWeakTable<object, UndoRoot> _roots = new ConditionalWeakTable<object, UndoRoot>();

        public static UndoService Current { get; } = new UndoService();

        public UndoRoot this[object root] => _roots.GetValue(root, _ => new UndoRoot());
    }

    public class UndoRoot
    {
        private readonly Stack<Change> _undo = new Stack<Change>();
        private readonly Stack<Change> _redo = new Stack<Change>();

        public bool CanUndo => _undo.Count > 0;

        public bool CanRedo => _redo.Count > 0;

        /// <summary>Records a change that has just been made; it clears what could be redone.</summary>
        public void AddChange(Change change, string description)
        {
            // This stub drops the description. MonitoredUndo keeps it as the description of the
            // recorded change set.
            _undo.Push(change);
            _redo.Clear();
        }

        public void Undo()
        {
            if (!CanUndo)
                return;
            var change = _undo.Pop();
            change.Undo();
            _redo.Push(change);
        }

        public void Redo()
        {
            if (!CanRedo)
                return;
            var change = _redo.Pop();
            change.Redo();
            _undo.Push(change);
        }
    }

    public abstract class Change
    {
        protected internal abstract void Undo();

        protected internal abstract void Redo();
    }

    public class DelegateChange : Change
    {
        private readonly Action _undoAction;
        private readonly Action _redoAction;

        public DelegateChange(object target, Action undoAction, Action redoAction, object changeKey)
        {
            _undoAction = undoAction;
            _redoAction = redoAction;
        }

        protected internal override void Undo() => _undoAction();

        protected internal override void Redo() => _redoAction();
    }
}
