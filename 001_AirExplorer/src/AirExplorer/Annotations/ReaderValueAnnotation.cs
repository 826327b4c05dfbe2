using System;
using System.Collections.Generic;
using System.Threading;
using AirExplorer.Items;

namespace AirExplorer.Annotations
{
    // This class manages an Undo/Redo history of names.
    // Listeners are notified whenever undo or redo becomes available or unavailable.
    internal class ReaderValueAnnotation
    {
        // Undo stack
        private Stack<String> _undoStack;

        // Redo stack
        private Stack<String> _redoStack;

        // Notified with whether redo is available
        private FieldWrapperItem _redoStateChanged;

        // Notified with whether undo is available
        private FieldWrapperItem _undoStateChanged;

        // Thread-safe registration of the redo state listener
        [System.Runtime.CompilerServices.SpecialName]
        public void ResolveTest(FieldWrapperItem setup)
        {
            // This is a lock-free compare-and-swap loop that retries until no other thread
            // replaced the delegate between the read and the swap.
            FieldWrapperItem current = _redoStateChanged;
            FieldWrapperItem original;
            do
            {
                original = current;
                FieldWrapperItem combined = (FieldWrapperItem)Delegate.Combine(original, setup);
                current = Interlocked.CompareExchange(ref _redoStateChanged, combined, original);
            } while ((Object)current != (Object)original);
        }
        [System.Runtime.CompilerServices.SpecialName]
        public void CountTest(FieldWrapperItem first)
        {
            FieldWrapperItem current = _redoStateChanged;
            FieldWrapperItem original;
            do
            {
                original = current;
                FieldWrapperItem remaining = (FieldWrapperItem)Delegate.Remove(original, first);
                current = Interlocked.CompareExchange(ref _redoStateChanged, remaining, original);
            } while ((Object)current != (Object)original);
        }

        // Thread-safe registration of the undo state listener
        [System.Runtime.CompilerServices.SpecialName]
        public void RateGetter(FieldWrapperItem task)
        {
            FieldWrapperItem current = _undoStateChanged;
            FieldWrapperItem original;
            do
            {
                original = current;
                FieldWrapperItem combined = (FieldWrapperItem)Delegate.Combine(original, task);
                current = Interlocked.CompareExchange(ref _undoStateChanged, combined, original);
            } while ((Object)current != (Object)original);
        }
        [System.Runtime.CompilerServices.SpecialName]
        public void ConcatGetter(FieldWrapperItem info)
        {
            FieldWrapperItem current = _undoStateChanged;
            FieldWrapperItem original;
            do
            {
                original = current;
                FieldWrapperItem remaining = (FieldWrapperItem)Delegate.Remove(original, info);
                current = Interlocked.CompareExchange(ref _undoStateChanged, remaining, original);
            } while ((Object)current != (Object)original);
        }

        // Initialize undo/redo stacks
        public ReaderValueAnnotation()
        {
            _undoStack = new Stack<String>();
            _redoStack = new Stack<String>();
        }

        // Helper to notify subscribers that undo/redo state changed
        private void CheckTest()
        {
            // Both listeners are told the current availability after every change, even when it
            // did not change.
            if (_redoStateChanged != null)
            {
                _redoStateChanged?.Invoke(_redoStack.Count > 0);
            }
            if (_undoStateChanged != null)
            {
                _undoStateChanged?.Invoke(_undoStack.Count > 0);
            }
        }

        // Register a change: push the name onto the undo stack and clear the redo stack
        public void ExcludeTest(String reference)
        {
            // A new change makes the redo history invalid, so it is cleared.
            _undoStack.Push(reference);
            _redoStack.Clear();
            CheckTest();
        }

        // Pop the next name to undo and push the provided current name onto the redo stack
        public String CollectTest(String v)
        {
            // An empty undo stack returns "" and leaves both stacks and the listeners untouched.
            if (_undoStack.Count != 0)
            {
                String item = _undoStack.Pop();
                // The caller passes the current name, which becomes the redo target; undo returns
                // the earlier name.
                _redoStack.Push(v);
                CheckTest();
                return item;
            }
            return "";
        }

        // Pop the next name to redo and push the current name onto the undo stack
        public String RemoveTest(String task)
        {
            // An empty redo stack returns "" without notifying the listeners.
            if (_redoStack.Count == 0)
            {
                return "";
            }
            String item = _redoStack.Pop();
            _undoStack.Push(task);
            CheckTest();
            return item;
        }
    }
}
