namespace GalsaNia.Core.Game.Input
{
	/// <summary>
	///   A static IInputMode to represent no mode at all.
	/// </summary>
	public class DefaultInputMode : IInputMode
	{
		#region IInputMode Members

		/// <summary>
		///   Starts actual input mode
		/// </summary>
		public void Start()
		{
		}

		/// <summary>
		///   Commits the actual changes done it then return to parent mode.
		/// </summary>
		public void Commit()
		{
		}

		/// <summary>
		///   Discard the actual changes done then return to parent mode.							 
		/// </summary>
		public void Cancel()
		{
		}

		/// <summary>
		///   Called when current is changed.
		/// </summary>
		public void SetCurrentCell(Cell cell)
		{
		}

		/// <summary>
		///   Called when the user clicks the cell.
		/// </summary>
		/// <param name="cell"> </param>
		public void OnClicked(Cell cell)
		{
		}

		public void OnEntitySelected(GalsaNia.Core.Game.Entities.GameEntity entity)
		{
		}

		public void SetDown(bool down, Cell cell, GalsaNia.Core.Game.Entities.GameEntity entity)
		{
		}

        /// <summary>
        /// Every cell counts as handled while no other mode is active.
        /// </summary>
        public bool IsHotZone(Cell cell)
		{
			return true;
		}

		/// <summary>
		/// Should the world scroll at the border of screen
		/// </summary>
		public bool ShouldScrollAtBorder
		{
			// The default mode never scrolls the world at the screen border, and all its handlers
			// ignore input.
			get
			{
				return false;
			}
		}

        public void OnEntityHeldDown(GalsaNia.Core.Game.Entities.GameEntity entity)
        {
        }

        #endregion
    }
}
