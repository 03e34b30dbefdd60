/*
 * A grid of toggles with one row per track and one column per step. A row of step indicators sits
 * above the grid, and a labelled toggle for each track sits to its left. StepNext advances a
 * playhead: it moves the warning brush to the next column and lights the matching indicator.
 * ValueAt reads a track's toggle in the current column. StepNext keeps the step field and
 * StepView.StepIndex equal.
 */
using SeldaVik.Hud.Base.Layout;
using SharpDX;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// Step toggle table
    /// </summary>
    /// <see cref="Component"/>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class StepSequencer : StackPanel
    {
        private readonly int trackCount;
        private int step;
        private StepView stepView;
        private ToggleGroup grid;
        private StackPanel<ToggleButton> trackHeaders;

        public int TrackCount
        {
            get { return trackCount; }
        }

        /// <summary>
        /// Resets the column being left to the normal brush before advancing, so only the current
        /// column shows the warning brush.
        /// </summary>
        public void StepNext()
        {
            for (int i = 0; i < trackCount; i++)
            {
                grid.ElementAt(i, step).SelectedBrush = eCustomBrush.WidgetForeground;
            }

            step++;
            // Wraps at the indicator count, which equals stepCount; with 18 steps, step 17
            // advances to 0.
            step = step % stepView.Children.Count;
            stepView.StepIndex = step;

            for (int i = 0; i < trackCount; i++)
            {
                grid.ElementAt(i, step).SelectedBrush = eCustomBrush.WidgetWarning;
            }
        }

        public bool ValueAt(int trackIndex)
        {
            // Reads the column shown by the indicator row, so before the first StepNext it reads
            // column 0.
            return grid.ValueAt(trackIndex, stepView.StepIndex);
        }

        public StepSequencer(int stepCount = 18, int trackCount = 8)
            : base(SharpDX.Vector2.Zero, Orientation.Horizontal)
        {
            this.trackCount = trackCount;
            this.stepView = new StepView(stepCount);

            grid = new ToggleGroup("", 0, 0, trackCount, stepCount);

            trackHeaders = new StackPanel<ToggleButton>(new Vector2(0, 0), Orientation.Vertical);
            trackHeaders.SuspendLayout();
            for (int trackIndex = 0; trackIndex < trackCount; trackIndex++)
            {
                // Labels count from 1, so track index 0 is shown as "Track: 1".
                int i = trackIndex + 1;
                     
                var header = new ToggleButton("Track: " + i, 0, 0, true);
                header.ShowName = true;
                header.Resize(75, 20);
                trackHeaders.AddChild(header);
            }

            trackHeaders.ResumeLayout(true);

            var headerColumn = new StackPanel(Vector2.Zero, Orientation.Vertical);
            headerColumn.Spacing = 2;
            // The spacer is as tall as the indicator row, which pushes the track labels down so
            // they line up with the grid rows beside them.
            headerColumn.AddChildren(true,
                new Empty(new RectangleF(0, 0, trackHeaders.Bounds.Width, stepView.Bounds.Height)),
                trackHeaders
            );

            var gridColumn = new StackPanel(Vector2.Zero, Orientation.Vertical);
            gridColumn.Spacing = 2;
            gridColumn.AddChildren(true,
                stepView,
                grid
            );


            AddChildren(true,
                headerColumn,
                gridColumn
            );
        }

        /// <summary>
        /// Step counter
        /// </summary>
        /// <see cref="T:SeldaVik.UIKit.StackPanel`1"/>
        private class StepView : StackPanel<ToggleButton>
        {
            private int stepIndex;

            public int StepIndex
            {
                get { return stepIndex; }
                set
                {
                    if (stepIndex != value)
                    {
                        stepIndex = value;
                        for (int i = 0; i < Children.Count; i++)
                        {
                            // Because i is always below Children.Count, the modulo leaves i
                            // unchanged, and only the indicator at stepIndex is switched on.
                            Children[i].Value = i % Children.Count == stepIndex;
                        }
                    }
                }
            }

            public StepView(int stepCount = 8)
                : base(SharpDX.Vector2.Zero, Orientation.Horizontal)
            {
                this.SuspendLayout();
                for (int i = 0; i < stepCount; i++)
                {
                    var item = new ToggleButton("", new RectangleF(0, 0, 20, 10), false);
                    // The indicators are disabled, so clicks and command keys do not toggle them;
                    // only StepIndex changes their value.
                    item.Enabled = false;
                    AddChild(item);
                }

                this.ResumeLayout(true);
            }
        }
    }
}
