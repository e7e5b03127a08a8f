/*
 * Base class for input modes. Commit and Cancel each run the subclass's internal step and then
 * CleanUp, so both ways of ending share one cleanup path. SetCurrentCell records the cell and
 * tells subclasses, through OnCurrentCellSet, whether it differs from the previous one. The other
 * input hooks do nothing unless overridden.
 */
namespace GalsaNia.Core.Game.Input
{
	public abstract class InputMode : IInputMode
	{
		/// <summary>
		///   Cell which current mouse position is hovering.
		/// </summary>
		protected Cell _currentCell;

		#region IInputMode Members

		public abstract void Start();

		public void Commit()
		{
			CommitInternal();
			CleanUp();
		}

		public void Cancel()
		{
			CancelInternal();
			CleanUp();
		}

		public void SetCurrentCell(Cell cell)
		{
			// The comparison is made before the field is overwritten, using Cell's == operator.
			bool changed = !(_currentCell == cell);
			_currentCell = cell;
			OnCurrentCellSet(cell, changed);
		}

		public virtual void OnClicked(Cell cell)
		{
		}

		public virtual void OnEntitySelected(GalsaNia.Core.Game.Entities.GameEntity entity)
		{
		}

		public virtual bool IsHotZone(Cell cell)
		{
			return true;
		}

		public abstract bool ShouldScrollAtBorder { get; }

		#endregion

		#region Abstract methods

		protected abstract void CommitInternal();
		protected abstract void CancelInternal();
		protected abstract void CleanUp();

		#endregion

		#region Virtual methods

		protected virtual void OnCurrentCellSet(Cell cell, bool changed)
		{
		}

		#endregion

		public virtual void SetDown(bool down, Cell cell, GalsaNia.Core.Game.Entities.GameEntity entity)
		{
		}


        #region IInputMode implementation
        public virtual void OnEntityHeldDown(GalsaNia.Core.Game.Entities.GameEntity entity)
        {

        }
        #endregion
    }
}
