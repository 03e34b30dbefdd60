/*
 * Shows a grid of numeric editors and publishes their values as a float spread, along with which
 * cell has focus. Grid size, range, slider and display settings are exposed as registered
 * properties. BeginEdit records an editor's value, and EndEdit pushes an undoable action that
 * writes the new or old value back to the same cell through Apply. Evaluate copies every value to
 * Output and reports the first focused cell. Values are saved as a float array with one entry per
 * child.
 */
using System;
using System.Linq.Expressions;

using SharpDX;
using SharpDX.Direct2D1;

using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.UIKit;
using SeldaVik.Graph.Interface;
using SeldaVik.API;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;
using SeldaVik.Core.Commands;

namespace SeldaVik.Nodes.Automaton
{
	#region PluginInfo
	[RootPatchNode(Name = "ValueEditor", Category = "UI", SystemName = "flt.autom.ui.valueeditor", Header="Widget")]
	#endregion PluginInfo
	public class ValueEditorNode : BaseRootWidgetNodeInstance<ValueEditorGroup>, ISerializableContent
	{
		IDataSource<Spread<float>> output;
		
		IDataSource<bool> isFocused;
		IDataSource<int> focusedIndex;
		
		UndoRedoStack undoStack = new UndoRedoStack();
		
		/// <summary>
		/// A single field shared by all cells. It holds the value from the most recent BeginEdit,
		/// which the matching EndEdit pairs with the edited value.
		/// </summary>
		float oldValue;
		
		public bool ApplyPostProperties 
		{
			get
			{
				return true;
			}
		}
		
		protected override void Initialized()
		{
			output = Container.CreateDataSource<Spread<float>>("Output");
			output.Value = new Spread<float>(1);
			
			control = new ValueEditorGroup(0.0f, 0.0f, 1, 1);			
			Container.RegisterProperty(control, () => control.RowCount, "Row Count");
			Container.RegisterProperty(control, () => control.ColumnCount, "Column Count");
			Container.RegisterProperty(control, () => control.Digits);			
			Container.RegisterProperty(control, () => control.HideCursor, "Hide Cursor");			
			Container.RegisterProperty(control, () => control.ControlWidth, "Control Width");			
			Container.RegisterProperty(control, () => control.ShowSlider, "Show Slider");						
			Container.RegisterProperty(control, () => control.MinValue, "Minimum Vaue");
			Container.RegisterProperty(control, () => control.MaxValue, "Maximum Value");
			Container.RegisterProperty(control, () => control.SliderSpeed, "Slider Speed");
			Container.RegisterProperty(control, () => control.ClampValue, "Clamp Value");
			Container.RegisterProperty(control, () => control.StepSize, "Step Size");
			
			isFocused = Container.CreateDataSource<bool>("Is Focused");
			focusedIndex = Container.CreateDataSource<int>("Focused Index");
			
			control.BeginEdit += Control_BeginEdit;
			control.EndEdit += Control_EndEdit;
			control.MoveChildren();
		}
		
		void Control_BeginEdit(object sender, EventArgs e)
		{
			var ve = (ValueEditor) sender;
			oldValue = ve.Value;			
		}
		
		void Apply(int i, float val)
		{
			control.SetValue(i, val);
		}
		
		void Control_EndEdit(object sender, EventArgs e)
		{		
			var ve = (ValueEditor) sender;
			// UserData carries the cell's index within the group.
			int idx = (int) ve.UserData;
			
			// The lambda captures idx, so a later undo or redo writes to the same cell even after
			// focus has moved.
			undoStack.ExecuteUndoAction(ve.Value, oldValue, (f) => Apply(idx, f));
		}

		public override void Evaluate()
        {
            output.Value.Set(control.Value, control.Value.Length); 
			
			// Reset on every evaluation, so -1 and false mean no cell has focus. The loop stops at
			// the first focused cell.
			isFocused.Value = false;
			focusedIndex.Value = -1;
			for (int i=0; i<control.Children.Count; i++)
			{
				var child = control.Children[i];
				if (child.textField.HasFocus)
				{
					isFocused.Value = true;
					focusedIndex.Value = i;
					break;
				}
				
			}
		}
		
		/// <summary>
		/// Replaces the private stack so later edits join the given history. Actions already
		/// recorded on the old stack are not carried over.
		/// </summary>
		public void AttachStack(UndoRedoStack undoStack)
		{
			this.undoStack = undoStack;
		}

		public Type SerializedContentType
		{
			get
			{
				return typeof(float[]);
			}
		}

		public object SerializedContentObject
		{
			get
			{
				var values = new float[control.Children.Count];
				for ( int i =0; i<values.Length; i++)
				{
					values[i] = control.Children[i].Value;
				}
				return values;
			}
			set
			{
				var values = (float[])value;
				// Writes one cell per array entry. If the array is shorter than the grid, the
				// remaining cells keep their current values.
				for(int i =0; i<values.Length; i++)
				{
					control.Children[i].Value = values[i];
				}
			}
		}
	}
}
