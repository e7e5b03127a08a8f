/*
 * Routes input events to a single current input mode and keeps the default mode active whenever no
 * other mode is. StartInputMode cancels the previous mode before installing the next one, hands
 * the new mode the last known cell and raises OnInputModeChanged. StopInputMode commits or cancels
 * the current mode and falls back to the default. The Inject methods are the entry points for cell
 * changes, clicks, presses and entity selection, and each one forwards to the current mode.
 */
using System;
using GalsaNia.Core.Game.Entities;
using GalsaNia.Core.Messages;

namespace GalsaNia.Core.Game.Input
{
	/// <summary>
	///   An InputManager which keeps the current input mode and falls back
	///   to a DefaultInputMode when no other mode is active.
	/// </summary>
	public class InputManager : 
        IInputManager
    {
        private IInputMode _defaultInputMode;

        private IInputMode _currentInputMode;
        private Cell _currentCell;
        private GalsaNia.Core.Game.Entities.GameEntity _currentEntity;

        private IWorldPositionProvider worldView;

        public float HandledTouchX { get; set; }

        public float HandledTouchY { get; set; }



        /// <summary>
        /// Instantiate a new DefaultInputMode as current mode. This mode is overriden
        /// by some entities while selecting or moving.
        /// </summary>
        public InputManager()
		{
			//Default InpulMode
			this.DefaultInputMode = new DefaultInputMode();
			// Starting the default here means _currentInputMode is set before any Inject call,
			// since those calls do not check for null.
			this.StartInputMode(this._defaultInputMode);
		}

        public void StartInputMode(IInputMode inputMode)
        {
            if (this._currentInputMode != null)
            {
                // When another mode is started directly, the previous mode is cancelled, never
                // committed. This also happens when the same mode is started again.
                this._currentInputMode.Cancel();
            }
            if (inputMode == null)
            {
                inputMode = this._defaultInputMode;
            }
            this._currentInputMode = inputMode;
            // The new mode receives the last cell passed to InjectCurrentCell before its Start
            // runs.
            this._currentInputMode.SetCurrentCell(this._currentCell);
            this._currentInputMode.Start();
            // WorldView must be set before a mode implementing IStartPositionInputMode is started.
            if (this._currentInputMode is IStartPositionInputMode)
            {
                ((IStartPositionInputMode)this._currentInputMode).StartPosition = this.WorldView.GetCurrentWorldViewCell();
            }
            if (this.OnInputModeChangedInvoker != null)
            {
                this.OnInputModeChangedInvoker(this, EventArgs.Empty);
            }
        }

        public void StopInputMode(InputModeStop stop)
        {
            IInputMode currentInputMode = this._currentInputMode;
            // The field is cleared before the mode's Commit or Cancel runs. If that call starts
            // another mode, StartInputMode does not cancel the stopping mode a second time, and
            // the check below keeps the new mode instead of the default.
            this._currentInputMode = null;
            // For any stop value other than these two, the mode is dropped without a Commit or
            // Cancel call.
            switch (stop)
            {
                case InputModeStop.Cancel:
                    currentInputMode.Cancel();
                    break;
                case InputModeStop.Commit:
                    currentInputMode.Commit();
                    break;
            }
            if (this._currentInputMode == null)
            {
                this.StartInputMode(this._defaultInputMode);
            }
        }

        public void InjectCurrentCell(Cell cell)
        {
            // The cell is stored so that a mode started later receives it in StartInputMode.
            this._currentCell = cell;
            this._currentInputMode.SetCurrentCell(cell);
        }

        public void InjectClicked(Cell cell)
        {
            this._currentInputMode.OnClicked(cell);
        }

        public void InjectEntitySelected(GalsaNia.Core.Game.Entities.GameEntity gameEntity)
        {
            this._currentInputMode.OnEntitySelected(gameEntity);
        }

        public void InjectEntityHeldDown(GalsaNia.Core.Game.Entities.GameEntity gameEntity)
        {
            this._currentInputMode.OnEntityHeldDown(gameEntity);
        }

        /// <summary>
        /// Gets a value indicating whether the world should scroll at the border.
        /// </summary>
        public bool SchouldScrollAtBorder
        {
            get
            {
                // The null check covers the moment inside StopInputMode when no mode is set.
                return this._currentInputMode != null && this._currentInputMode.ShouldScrollAtBorder;
            }
        }

        public IInputMode GetCurrentInputMode()
        {
            return this._currentInputMode;
        }

        public bool IsDefaultInputMode()
        {
            // Compares by reference, so this returns false if DefaultInputMode was replaced while
            // the old default is still running.
            return this._currentInputMode == this._defaultInputMode;
        }

        public Cell CurrentCell
        {
            get
            {
                return this._currentCell;
            }
        }

        public IInputMode DefaultInputMode
        {
            get
            {
                return this._defaultInputMode;
            }
            set
            {
                // Only the fallback is replaced; the mode currently running is not changed.
                this._defaultInputMode = value;
            }
        }

        public IWorldPositionProvider WorldView
        {
            get
            {
                return this.worldView;
            }
            set
            {
                this.worldView = value;
            }
        }

        public void InjectDown(Cell cell, GameEntity gameEntity)
        {
            // The entity from the press is kept so that InjectUp hands the mode the same entity,
            // even when the release happens on another cell. It is cleared after the release.
            this._currentEntity = gameEntity;
            this._currentInputMode.SetDown(true, cell, this._currentEntity);
        }

        public void InjectUp(Cell cell)
        {
            this._currentInputMode.SetDown(false, cell, this._currentEntity);
            this._currentEntity = null;
        }

        #region IInputMode Members

        public bool Handles(Cell cell)
        {
            return this._currentInputMode != null && this._currentInputMode.IsHotZone(cell);
        }

        public void InjectDoubleClick(Cell cell)
        {
        }

        private EventHandler OnInputModeChangedInvoker;

        /// <summary>
        ///   Fires immediatly after the current input mode changes.
        /// </summary>
        public event EventHandler OnInputModeChanged
        {
            add
            {
                this.OnInputModeChangedInvoker += value;
            }
            remove
            {
                this.OnInputModeChangedInvoker -= value;
            }
        }

        #endregion
    }
}
