/*
 * Gathers edits to one container's parameters into a single undoable command. ChangeParameterValue
 * applies each edit at once and records the value each key had before its first edit, plus its
 * latest value. Undo writes back the old values and Redo the latest ones. Every change notifies
 * the container with a copy of the parameters taken before it and the live parameters after it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LevelEditor
{
    public class UpdateGridDataContainer : Command
    {
        private IGridDataContainer m_GridDataContainer;
        private List<KeyValuePair<string, int>> m_OldParameterValue = new List<KeyValuePair<string, int>>();
        private List<KeyValuePair<string, int>> m_NewParameterValue = new List<KeyValuePair<string, int>>();

        public UpdateGridDataContainer(string name, IGridDataContainer container) : base(name)
        {
            this.m_GridDataContainer = container;
        }

        /// <summary>
        /// Empty because ChangeParameterValue applies edits as it records them.
        /// </summary>
        public override void Execute()
        {

        }

        public override void Redo()
        {
            // The copy is taken first, because the loop below changes the live parameters.
            var oldParameters = new Dictionary<string, int>(m_GridDataContainer.GridData.Parameters);
            foreach (var param in m_NewParameterValue)
            {
                m_GridDataContainer.GridData.ChangeParameterValue(param.Key, param.Value);
            }

            m_GridDataContainer.OnParameterValueChanged(oldParameters, m_GridDataContainer.GridData.Parameters);
        }

        public override void Undo()
        {
            var oldParameters = new Dictionary<string, int>(m_GridDataContainer.GridData.Parameters);
            foreach (var param in m_OldParameterValue)
            {
                m_GridDataContainer.GridData.ChangeParameterValue(param.Key, param.Value);
            }

            m_GridDataContainer.OnParameterValueChanged(oldParameters, m_GridDataContainer.GridData.Parameters);
        }

        /// <summary>
        /// Editing a key again only replaces its new value; its old value stays the one read on the
        /// first edit. For example, a parameter at 3 set to 5 and then to 7 undoes to 3 and redoes
        /// to 7.
        /// </summary>
        public void ChangeParameterValue(string paramKey, int paramValue)
        {
            bool isAlreadyChanged = false;
            for (int i = 0; i < m_NewParameterValue.Count; i++)
            {
                if (m_NewParameterValue[i].Key == paramKey)
                {
                    m_NewParameterValue[i] = new KeyValuePair<string, int>(paramKey, paramValue);
                    isAlreadyChanged = true;
                    break;
                }
            }

            if (isAlreadyChanged == false)
            {
                var oldParameter = new KeyValuePair<string, int>(paramKey, m_GridDataContainer.GridData.GetParameterValue(paramKey));
                var newParameter = new KeyValuePair<string, int>(paramKey, paramValue);

                m_OldParameterValue.Add(oldParameter);
                m_NewParameterValue.Add(newParameter);
            }

            var oldParameters = new Dictionary<string, int>(m_GridDataContainer.GridData.Parameters);

            m_GridDataContainer.GridData.ChangeParameterValue(paramKey, paramValue);
            m_GridDataContainer.OnParameterValueChanged(oldParameters, m_GridDataContainer.GridData.Parameters);
        }
    }
}
