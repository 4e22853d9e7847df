/*
 * Keeps the property values of registered blocks in step with each other, grouped by the value of
 * each block's first property, a selection used as the parameter id. For each id it holds copies
 * of the remaining properties; a block joining an existing id takes those values, while a new id
 * is seeded from the joining block. When a value property of a registered block changes, the copy
 * for its id is updated and every registered block is refreshed from its own id's copy; changing
 * the first property moves the block to another id.
 */
namespace Elrivia.Plc
{
	/// <summary>	A class to host the synchronisation logic for all connected user parameter blocks.</summary>

	using System.Collections.Generic;

	public class UserParameterManager
	{
		private const int UserParameterReadBlockId = 3;
		private const int UserParameterSaveBlockId = 2;
		/// <summary>
		/// Maps each registered block to the id it was last filed under, so ChangeParameterId can
		/// spot a real change.
		/// </summary>
		private readonly Dictionary<BlockInstantiation, string> blockMap = new Dictionary<BlockInstantiation, string>();
		/// <summary>
		/// Per id, copies of block properties 1 to n in order; entry i here corresponds to block
		/// property i + 1.
		/// </summary>
		private readonly Dictionary<string, List<PropertyInstantiation>> propertyMap = new Dictionary<string, List<PropertyInstantiation>>();

		public bool IsUserParameterBlock(BlockInstantiation block)
		{
			var simpleBlock = block.Block as SimpleBlock;
			if (simpleBlock != null)
				return (simpleBlock.Id == UserParameterReadBlockId || simpleBlock.Id == UserParameterSaveBlockId);
			return false;
		}

		public void Clear()
		{
			foreach (BlockInstantiation block in blockMap.Keys)
				block.PropertyValueChanged -= OnPropertyValueChanged;
			blockMap.Clear();
			propertyMap.Clear();
		}

		public void AddBlock(BlockInstantiation block)
		{
			string parameterId = (block.Properties[0] as SelectionPropertyInstantiation).Value;
			// Dictionary.Add throws ArgumentException if the same block is added twice without a
			// Clear in between.
			blockMap.Add(block, parameterId);

			if (propertyMap.ContainsKey(parameterId))
				UpdateBlockPropertyValuesFromMap(block);
			else
				AddPropertyMapEntry(block);
			block.PropertyValueChanged += OnPropertyValueChanged;
		}

		private void AddPropertyMapEntry(BlockInstantiation block)
		{
			string parameterId = (block.Properties[0] as SelectionPropertyInstantiation).Value;
			var parameterProperties = new List<PropertyInstantiation>();
			for (int i = 1; i < block.Properties.Count; i++)
			{
				var property = block.Properties[i];
				parameterProperties.Add(CopyProperty(property));
			}
			propertyMap.Add(parameterId, parameterProperties);
		}

		private void UpdateBlockPropertyValuesFromMap(BlockInstantiation block)
		{
			string parameterId = (block.Properties[0] as SelectionPropertyInstantiation).Value;
			var parameterProperties = propertyMap[parameterId];
			// Detached while copying so that any PropertyValueChanged raised by these assignments
			// is not handled here again.
			block.PropertyValueChanged -= OnPropertyValueChanged;
			for (int i = 0; i < parameterProperties.Count; i++)
			{
				CopyPropertyValue(parameterProperties[i], block.Properties[i + 1]);
			}
			block.PropertyValueChanged += OnPropertyValueChanged;
		}

		private void OnPropertyValueChanged(BlockInstantiation block, PropertyInstantiation property)
		{
			if (block.Properties.IndexOf(property) > 0)
				ChangePropertyValue(block, property);
			else
				ChangeParameterId(block, property);
		}

		private void ChangePropertyValue(BlockInstantiation block, PropertyInstantiation property)
		{
			string parameterId = (block.Properties[0] as SelectionPropertyInstantiation).Value;
			var parameterProperties = propertyMap[parameterId];
			int propertyIndex = block.Properties.IndexOf(property);
			// Block property indices run one ahead of the map: a change to block property 2 lands
			// in map entry 1.
			CopyPropertyValue(property, parameterProperties[propertyIndex - 1]);

			foreach (BlockInstantiation relatedBlock in blockMap.Keys)
				UpdateBlockPropertyValuesFromMap(relatedBlock);
		}

		private void ChangeParameterId(BlockInstantiation block, PropertyInstantiation property)
		{
			string oldParameterId = blockMap[block];
			string parameterId = (property as SelectionPropertyInstantiation).Value;
			if (oldParameterId != parameterId)
			{
				if (propertyMap.ContainsKey(parameterId))
					UpdateBlockPropertyValuesFromMap(block);
				else
					AddPropertyMapEntry(block);
				// The entry for the old id stays in the map, so blocks still filed under that id
				// keep their values.
				blockMap[block] = parameterId;
			}
		}

		private void CopyPropertyValue(PropertyInstantiation sourceProperty, PropertyInstantiation targetProperty)
		{
			// Dispatches on the source type; the target must be the same kind, since a mismatched
			// target becomes null under the as cast.
			if (sourceProperty is RealPropertyInstantiation)
				(targetProperty as RealPropertyInstantiation).Value = (sourceProperty as RealPropertyInstantiation).Value;
			else if (sourceProperty is StringPropertyInstantiation)
				(targetProperty as StringPropertyInstantiation).Value = (sourceProperty as StringPropertyInstantiation).Value;
			else if (sourceProperty is SelectionPropertyInstantiation)
				(targetProperty as SelectionPropertyInstantiation).Value = (sourceProperty as SelectionPropertyInstantiation).Value;
			else
				throw new System.ApplicationException("Unsupported property type");
		}

		private PropertyInstantiation CopyProperty(PropertyInstantiation property)
		{
			PropertyInstantiation copiedProperty;
			if (property is RealPropertyInstantiation)
				copiedProperty = new RealPropertyInstantiation((property as RealPropertyInstantiation).Property);
			else if (property is StringPropertyInstantiation)
				copiedProperty = new StringPropertyInstantiation((property as StringPropertyInstantiation).Property);
			else if (property is SelectionPropertyInstantiation)
				copiedProperty = new SelectionPropertyInstantiation((property as SelectionPropertyInstantiation).Property);
			else
				throw new System.ApplicationException("Unsupported property type");
			CopyPropertyValue(property, copiedProperty);
			return copiedProperty;
		}
	}
}
