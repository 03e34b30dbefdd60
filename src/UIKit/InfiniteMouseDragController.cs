/*
 * Turns vertical mouse motion into a value change while the pointer stays in place. Begin captures
 * the mouse and records its position. Each Move shifts the value by one step and warps the pointer
 * back to that position, and End releases capture and restores the cursor. Move does nothing
 * unless Begin has been called, so calls must go Begin, Move, End.
 */
using System;
using SharpDX;
using SeldaVik.Core;
using SeldaVik.Core.Input;

namespace SeldaVik.UIKit
{
	/// <summary>
	/// Mouse drag that will never leave the region
	/// </summary>
	public class InfiniteMouseDragController
	{
		public event EventHandler BeginDrag;
		public event EventHandler EndDrag;
		public event EventHandler ValueChanged;
		
		private float y;
		private float initialValue;
		private float currentValue;
		public float CurrentValue {
		get { return currentValue; }
	}
		
		bool hideCursor;
		public float BaseSpeed = 0.01f;
		public float? MinStepSize = null;
		bool isDragging;
		public bool IsDragging {
			get { return isDragging; }
		}
		
		public void Begin(float y, float initialValue, bool hideCursor, IUIElement element)
		{
			this.initialValue = initialValue;
			this.currentValue = initialValue;
			this.lastPosition = InteractionContext.Mouse.AbsolutePosition;
			
			InteractionContext.Mouse.AcquireCapture(element);
			
			this.y = y;
			this.isDragging = true;
			this.hideCursor = hideCursor;
			if(hideCursor)
				InteractionContext.Mouse.Visible = false;
			
			if(BeginDrag != null)
				BeginDrag(this, EventArgs.Empty);
		}

		Vector2 lastPosition;
		
		public void Move(float y, ModifierKeys modifierKeys)
		{
			if(!isDragging) return;
			
			Vector2 newPos = InteractionContext.Mouse.AbsolutePosition;
			if(newPos == this.lastPosition) return;
			
			float diffY = newPos.Y - this.lastPosition.Y;
			if(diffY == 0) return;
			
			
			float multiplier = modifierKeys.GetMultiplier();
				
			// The step uses only the direction of motion, not its distance: with BaseSpeed 0.01
			// and a multiplier of 10, a positive diffY subtracts 0.1 and a negative one adds 0.1.
			float step = BaseSpeed * multiplier;
			// MinStepSize sets a floor on the step before its sign is applied.
			if(MinStepSize != null)
				step = Math.Max(step, MinStepSize.Value);
			
			step = step * Math.Sign(diffY);
			
			this.currentValue -= step;
				
			if(ValueChanged != null)
				ValueChanged(this, EventArgs.Empty);
			
			InteractionContext.Mouse.AbsolutePosition = lastPosition;
		}
		
		public void End(int y)
		{
			InteractionContext.Mouse.ReleaseCapture();
			
			if(hideCursor)
				InteractionContext.Mouse.Visible = true;
			if(EndDrag != null)
			{
				EndDrag(this, EventArgs.Empty);
			}
			isDragging = false;
		}
	}
}
