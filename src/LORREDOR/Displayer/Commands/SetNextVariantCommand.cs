/*
 * Synchronized undoable command that moves each given multi-variant node to its next variant and,
 * on undo, to its previous one. Each variant switch reports completion through the
 * OnSetVariantDone callback, which counts completions. IsDone becomes true once that count equals
 * the number of nodes, so a caller can poll it until every switch has finished. Each switch is
 * wrapped in removal and reapplication of the item's axis snap offset.
 */
using System.Collections.Generic;
using LORREDOR.Manipulation;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    public class SetNextVariantCommand : Command.ISynchronizedCommand
    {
        private static string _name = "SetNextVariant";
        private readonly List<NodeReference> _multiVariantItemRefs;
        /// <summary>
        /// Reset to 0 at the start of Do and Undo and incremented once per completion callback.
        /// </summary>
        private int _numberOfVariantSet;

        public SetNextVariantCommand() { }

        public SetNextVariantCommand(List<Node> multiVariantItems)
        {
            // References are stored so each Do or Undo resolves the nodes again.
            _multiVariantItemRefs = multiVariantItems.ConvertAll(item => item.Reference);
            _numberOfVariantSet = 0;
        }

        public string GetName()
        {
            return _name;
        }

        public bool Do()
        {
             if(_multiVariantItemRefs == null || _multiVariantItemRefs.Count == 0)
             {
                  Logger.LogError("The list of multi variant items is empty");
                  return false;
              }

            _numberOfVariantSet = 0;
            foreach (NodeReference nodeRef in _multiVariantItemRefs)
            {
                var node = nodeRef.Node;
                (node as Item).RemoveAxisSnapLocalOffset();
               // Completion is signalled through the callback, so the count, not Do's return
               // value, tells when every switch has finished.
               node.SetNextVariant(OnSetVariantDone);
                (node as Item).ApplyAxisSnapLocalOffset();

            }

            return true;
        }

        public void Undo()
        {
            _numberOfVariantSet = 0;
            foreach (NodeReference nodeRef in _multiVariantItemRefs)
            {
                var node = nodeRef.Node;
                (node as Item).RemoveAxisSnapLocalOffset();
                // Undo steps each node back one variant rather than restoring a recorded one.
                node.SetPreviousVariant(OnSetVariantDone);
                (node as Item).ApplyAxisSnapLocalOffset();
            }
        }

        private void OnSetVariantDone()
        {
            ++_numberOfVariantSet;
        }

        public void OnDiscardFromUndoHistory()
        {
            //do nothing
        }

        public void OnDiscardFromRedoHistory()
        {
            //do nothing
        }

        /// <summary>
        /// With 3 nodes, IsDone stays false until the third callback has run.
        /// </summary>
        public bool IsDone()
        {
            return _numberOfVariantSet == _multiVariantItemRefs.Count;
        }
    }
}
