/*
 * Keeps undo and redo histories of path strings; callers pass the current path into Undo or Redo,
 * which stores it on the opposite stack and returns the previous one.
 */
using System.Collections.Generic;

namespace UndoHistory
{
    internal class UndoRedoStack
    {
        private Stack<string> undoStack;

        private Stack<string> redoStack;

        public event EJuUumoZ99pXxeQU1Rq.StateChangedHandler CanRedoChanged;

        public event EJuUumoZ99pXxeQU1Rq.StateChangedHandler CanUndoChanged;

        public UndoRedoStack()
        {
            undoStack = new Stack<string>();
            redoStack = new Stack<string>();
        }

        /// <summary>
        /// Reports both stacks after each change, redo first and then undo, and each handler
        /// receives whether its stack is non-empty.
        /// </summary>
        private void RaiseStateChanged()
        {
            if (CanRedoChanged != null)
            {
                this.CanRedoChanged(redoStack.Count > 0);
            }
            if (CanUndoChanged != null)
            {
                this.CanUndoChanged(undoStack.Count > 0);
            }
        }

        public void Record(string path)
        {
            undoStack.Push(path);
            // A new recording discards any redo history.
            redoStack.Clear();
            this.RaiseStateChanged();
        }

        public string Undo(string path)
        {
            if (undoStack.Count == 0)
            {
                // An empty string signals that nothing was available, and the passed path is then
                // not stored.
                return "";
            }
            string result = undoStack.Pop();
            redoStack.Push(path);
            this.RaiseStateChanged();
            return result;
        }

        public string Redo(string path)
        {
            if (redoStack.Count == 0)
            {
                return "";
            }
            string result = redoStack.Pop();
            undoStack.Push(path);
            this.RaiseStateChanged();
            return result;
        }
    }
}
