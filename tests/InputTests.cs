/*
 * Checks that the input manager passes cell, click, press, release, selection and hold events to
 * the input mode it is running, and how it starts, commits, cancels and replaces modes.
 * RecordingMode appends one text line for each callback it gets, so each test compares the whole
 * log against the expected order of calls. View fixes the world view cell, and the manager hands
 * that cell to a mode that accepts a start position.
 */
using System;
using System.Collections.Generic;
using GalsaNia.Core.Game;
using GalsaNia.Core.Game.Entities;
using GalsaNia.Core.Game.Input;
using Xunit;
using static GalsaNia.Core.Tests.World;

namespace GalsaNia.Core.Tests
{
    public class InputTests
    {
        /// <summary>
        /// Returns a fixed cell, which the first test expects to see logged as start position 4,4
        /// right after start.
        /// </summary>
        class View : IWorldPositionProvider
        {
            public Cell GetCurrentWorldViewCell()
            {
                return C(4, 4);
            }
        }

        /// <summary>
        /// A game's input mode that writes down what it is told.
        /// </summary>
        class RecordingMode : InputMode, IStartPositionInputMode
        {
            /// <summary>
            /// Every callback appends here, so a test can check both the exact order and the number
            /// of calls.
            /// </summary>
            public readonly List<string> Log = new List<string>();
            /// <summary>
            /// Runs after the commit entry is logged; the second test uses it to start another mode
            /// from inside a commit.
            /// </summary>
            public Action OnCommit;

            public Cell StartPosition
            {
                // Only logs; in the tests this entry comes right after start, so the manager sets
                // the start position after calling Start.
                set { Log.Add("start position " + value.X + "," + value.Y); }
            }

            public override bool ShouldScrollAtBorder
            {
                get { return true; }
            }

            public override void Start()
            {
                Log.Add("start");
            }

            protected override void CommitInternal()
            {
                Log.Add("commit");
                if (OnCommit != null)
                    OnCommit();
            }

            protected override void CancelInternal()
            {
                Log.Add("cancel");
            }

            protected override void CleanUp()
            {
                Log.Add("clean up");
            }

            protected override void OnCurrentCellSet(Cell cell, bool changed)
            {
                // A null cell logs none, and changed is appended only when the manager reports
                // that the cell differs from the last one.
                Log.Add("cell " + (cell == null ? "none" : cell.X + "," + cell.Y) + (changed ? " changed" : ""));
            }

            public override void OnClicked(Cell cell)
            {
                Log.Add("clicked " + cell.X + "," + cell.Y);
            }

            public override void SetDown(bool down, Cell cell, GameEntity entity)
            {
                Log.Add((down ? "down " : "up ") + cell.X + "," + cell.Y + (entity == null ? "" : " entity"));
            }

            public override void OnEntityHeldDown(GameEntity entity)
            {
                Log.Add("held");
            }

            public override void OnEntitySelected(GameEntity entity)
            {
                Log.Add("selected");
            }
        }

        [Fact]
        public void ManagerDrivesTheCurrentMode()
        {
            var manager = new InputManager { WorldView = new View() };
            var changes = 0;
            manager.OnInputModeChanged += (sender, e) => changes++;
            var mode = new RecordingMode();
            // Before any mode runs, the manager reports the default mode and SchouldScrollAtBorder
            // is false.
            Assert.True(manager.IsDefaultInputMode());
            Assert.False(manager.SchouldScrollAtBorder);

            // A cell given with no mode running is still kept: starting the mode hands it over as
            // cell 1,1 changed, before start.
            manager.InjectCurrentCell(C(1, 1));
            manager.StartInputMode(mode);
            // Giving the same cell again logs it without changed; 2,1 then counts as a change.
            manager.InjectCurrentCell(C(1, 1));
            manager.InjectCurrentCell(C(2, 1));
            manager.InjectClicked(C(2, 1));
            manager.InjectEntitySelected(new GameEntity());
            manager.InjectDown(C(2, 1), new GameEntity());
            // The first release still carries the entity from the earlier press, logged as up 3,1
            // entity; the second release has none.
            manager.InjectUp(C(3, 1));
            manager.InjectUp(C(3, 1));
            manager.InjectEntityHeldDown(new GameEntity());
            Assert.Same(mode, manager.GetCurrentInputMode());
            // With a mode running, the manager's flag follows the mode's ShouldScrollAtBorder,
            // which is true here.
            Assert.True(manager.SchouldScrollAtBorder);
            Assert.True(manager.Handles(C(9, 9)));
            manager.StopInputMode(InputModeStop.Commit);

            Assert.Equal(new[] { "cell 1,1 changed", "start", "start position 4,4", "cell 1,1", "cell 2,1 changed",
                "clicked 2,1", "selected", "down 2,1 entity", "up 3,1 entity", "up 3,1", "held", "commit", "clean up" }, mode.Log);
            Assert.True(manager.IsDefaultInputMode());
            // CurrentCell keeps the last cell given after the mode ends, and OnInputModeChanged
            // fired twice across the start and the stop.
            Assert.Equal(C(2, 1), manager.CurrentCell);
            Assert.Equal(2, changes);
        }

        [Fact]
        public void StartingOrStoppingAModeEndsTheOneBefore()
        {
            var manager = new InputManager { WorldView = new View() };
            var first = new RecordingMode();
            var second = new RecordingMode();

            manager.StartInputMode(first);
            // Starting null ends the running mode by cancel and then clean up, and leaves the
            // default mode; cell none shows that no cell had been given yet.
            manager.StartInputMode(null);
            Assert.True(manager.IsDefaultInputMode());
            Assert.Equal(new[] { "cell none", "start", "start position 4,4", "cancel", "clean up" }, first.Log);

            first.Log.Clear();
            // A mode started during another mode's commit must not cancel the committing mode, and
            // it stays the current mode afterwards.
            first.OnCommit = () => manager.StartInputMode(second);
            manager.StartInputMode(first);
            manager.StopInputMode(InputModeStop.Commit);
            Assert.Same(second, manager.GetCurrentInputMode());
            Assert.DoesNotContain("cancel", first.Log);

            manager.StopInputMode(InputModeStop.Cancel);
            // A cancel is followed by clean up, after which the manager is back in its default
            // mode.
            Assert.Equal(new[] { "cancel", "clean up" }, second.Log.GetRange(second.Log.Count - 2, 2));
            Assert.True(manager.IsDefaultInputMode());
        }
    }
}
