/*
 * Builds the palette's parameter panel for one grid type. Init creates a slider or button item for
 * each editable parameter, common parameters first, then the type's own. Value changes are written
 * straight into the mounted container's grid data by parameter name, and pointer clicks on items
 * are ignored.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LevelEditor
{
	[RequireComponent(typeof(Canvas))]
	public class PaletteParameterPanelUI : ParameterPanelUIBase
	{
		private Canvas m_Canvas;
		private CanvasGroup m_CanvasGroup;

		public Canvas Canvas { get => m_Canvas; }
		public CanvasGroup CanvasGroup { get => m_CanvasGroup; }

		private void Awake()
		{
			m_Canvas = GetComponent<Canvas>();
			m_CanvasGroup = GetComponent<CanvasGroup>();
		}

		public override void Init(GridType type)
		{
			// The count continues across both loops: with 2 editable common parameters and 3
			// editable type parameters, the items receive 0 to 4.
			int orderInLayer = 0;

			// common parameters
			foreach (var paramData in GridTypeManager.GridTable.CommonParameters)
			{
				if (paramData.IsEditable)
				{
					// ValueSlider parameters get the slider prefab; every other UI type gets the
					// button prefab.
					ParameterUIBase paramUIItem = paramData.UIType == GridType.ParameterUIType.ValueSlider
						? Instantiate(m_SliderParameterPrefab, m_ItemRoot).GetComponent<ParameterUIBase>()
						: Instantiate(m_ButtonParameterPrefab, m_ItemRoot).GetComponent<ParameterUIBase>();

					paramUIItem.Init(orderInLayer, paramData);
					m_ParameterUIItems.Add(paramUIItem);
					orderInLayer++;
				}
			}

			// Non-editable parameters get no item, so ParameterUIItems can be empty even when the
			// type has parameters.
			foreach (var paramData in type.Parameters)
			{
				if (paramData.IsEditable)
				{
					ParameterUIBase paramUIItem = paramData.UIType == GridType.ParameterUIType.ValueSlider
						? Instantiate(m_SliderParameterPrefab, m_ItemRoot).GetComponent<ParameterUIBase>()
						: Instantiate(m_ButtonParameterPrefab, m_ItemRoot).GetComponent<ParameterUIBase>();

					paramUIItem.Init(orderInLayer, paramData);
					m_ParameterUIItems.Add(paramUIItem);
					orderInLayer++;
				}
			}
		}

		protected override void handleOnParameterUIValueChanged(GridType.GridParameterData param, int value)
		{
			// Applies each change immediately to the mounted container's grid data, with no
			// command issued.
			m_GridDataContainer.GridData.ChangeParameterValue(param.ParamName, value);
		}

		protected override void handleOnPointerClickParameterUI(GridInputAction action)
		{

		}
	}
}
